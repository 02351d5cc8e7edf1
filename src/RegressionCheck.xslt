<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the XML of a RegressionCheck (check/section/block/item) into an HTML report. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/check">
    <html>
      <head>
        <title><xsl:value-of select="@title"/></title>
        <style>
          .Information { color: #335; } .Warning { color: #a60; } .Error { color: #c00; } .Severe { color: #c00; font-weight: bold; }
        </style>
      </head>
      <body>
        <h1><xsl:value-of select="@title"/></h1>
        <xsl:apply-templates/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="section">
    <div class="section">
      <xsl:element name="h{count(ancestor::section) + 2}"><xsl:value-of select="@title"/></xsl:element>
      <xsl:apply-templates/>
    </div>
  </xsl:template>

  <xsl:template match="block">
    <div class="block">
      <h5><xsl:value-of select="@title"/></h5>
      <ul><xsl:apply-templates/></ul>
    </div>
  </xsl:template>

  <xsl:template match="item">
    <li class="{@level}">
      <b><xsl:value-of select="@level"/>: </b>
      <xsl:choose>
        <xsl:when test="@message"><xsl:value-of select="@message"/></xsl:when>
        <xsl:when test="@type='SimulationInputConstant'">Input <xsl:value-of select="@data1"/> is the same in every simulation.</xsl:when>
        <xsl:when test="@type='SimulationInputValueCount'">Input <xsl:value-of select="@data1"/> takes only <xsl:value-of select="@data2"/> different values.</xsl:when>
        <xsl:when test="@type='SimulationInputRange'">Input <xsl:value-of select="@data1"/> has a gap of <xsl:value-of select="@data2"/>% of its range, from <xsl:value-of select="@data3"/> to <xsl:value-of select="@data4"/>.</xsl:when>
        <xsl:when test="@type='SimulationOutputConstant'">Output <xsl:value-of select="@data1"/> is the same in every simulation.</xsl:when>
        <xsl:when test="@type='BadSpyroRuns'"><xsl:value-of select="@data2"/> of <xsl:value-of select="@data3"/> runs failed; <xsl:value-of select="@data1"/> were OK.</xsl:when>
        <xsl:when test="@type='SpyroMessages'"><xsl:value-of select="@data2"/> runs with the result "<xsl:value-of select="@data1"/>".</xsl:when>
        <xsl:otherwise><xsl:value-of select="@type"/>: <xsl:for-each select="@*[starts-with(name(), 'data')]"><xsl:value-of select="."/><xsl:text> </xsl:text></xsl:for-each></xsl:otherwise>
      </xsl:choose>
    </li>
  </xsl:template>
</xsl:stylesheet>
