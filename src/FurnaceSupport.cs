/*
 * Lazily builds and caches the name lists for furnace regression inputs, outputs and composition
 * components, and offers two calculations: min/max/mean statistics over simulations, and a molar
 * hydrogen-to-carbon ratio. Most lists come from splitting comma-separated values returned by
 * RegressionBuilder.Config. Each list is built on first access, kept in a static field and
 * returned as the same instance after that. The combined lists are built from the others:
 * StandardFurnaceInputs uses RegressionInputs and CompositionNames, and StandardFurnaceOutputs
 * uses FixedOutputs and CompositionNames, so first access to either also fills those caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    public static class FurnaceSupport
    {

        // Fields

        private static ComponentList _components;

        /// <summary>
        /// Cache of component names, one per entry of ComponentList.Components and in the same
        /// order; filled by CompositionNames.
        /// </summary>
        private static List<string> _compositionNames;

        private static List<string> _fixedInputs;

        private static List<string> _fixedOutputs;

        private static List<string> _fixedRegressionInputs;

        private static List<string> _standardFurnaceInputs;

        private static List<string> _standardFurnaceOutputs;

        private static List<string> _keyComponents;

        // Enumerations

        public enum InputIndex : int
        {
            Constant = 0,
            Flowrate = 1,
            SteamRatio = 2,
            TemperatureIn = 3,
            CokeThickness = 4,
            HCRatio = 5,
            PressureOut = 6,
            Control = 7,
            TotalFlowrate = 8,
            ResidenceTime = 9,
            Composition = 10,
        }

        /// <summary>
        /// Output positions: twelve scalar outputs from 0 to 11, then Composition at 12.
        /// </summary>
        public enum OutputIndex : int
        {
            MaxWallTemperature = 0,
            MaxTubeTemperature = 1,
            CoilDuty = 2,
            CoilTemperature = 3,
            TubeOutletTemperature = 4,
            PressureDropCoil = 5,
            CoilInletPressure = 6,
            RadiantWallTemperature = 7,
            MaxCokingRate = 8,
            PropyleneEthyleneRatio = 9,
            PressureDropInOutletLine = 10,
            POut = 11,
            Composition = 12,
        }

        // Methods

        /// <summary>
        /// Populate the statistics of the variables
        /// </summary>
        /// <param name="variables">Variables</param>
        /// <param name="simulations">Simulations</param>
        /// <param name="values">Values</param>
        public static void Statistics(List<VariableBuildInfo> variables, List<FurnaceSimulationInfo> simulations, ref double[,] values)
        {
            // Counts the simulations that take part, which are those that are enabled and have a
            // nonzero weight; values is indexed as [variable, simulation], and Weight only decides
            // inclusion and does not scale any value.
            int n = 0;
            for (int i = 0; i < simulations.Count; i++)
            {
                if (simulations[i].Enabled && simulations[i].Weight != 0)
                {
                    for (int j = 0; j < variables.Count; j++)
                    {
                        double d = values[j, i];
                        VariableBuildInfo vi = variables[j];

                        // The first included simulation seeds Min, Max and Mean, which overwrites
                        // anything already stored on the variable; if no simulation is included,
                        // the variables keep their previous values.
                        if (n == 0)
                        {
                            vi.Min = vi.Max = vi.Mean = d;
                        }
                        else
                        {
                            // Until the final division, Mean holds a running sum.
                            vi.Mean += d;
                            if (d < vi.Min)
                            {
                                vi.Min = d;
                            }
                            if (d > vi.Max)
                            {
                                vi.Max = d;
                            }
                        }
                    }
                    // Incremented once per included simulation, after every variable has taken its
                    // value.
                    n++;
                }
            }
            // With one included simulation the sum already equals that value, so dividing is
            // skipped. Example: values 2, 5 and 8 from three included simulations give Min 2, Max
            // 8 and Mean 15 / 3 = 5.
            if (n > 1)
            {
                foreach (VariableBuildInfo vi in variables)
                {
                    vi.Mean /= n;
                }
            }
        }

        // Properties

        public static List<string> FixedInputs
        {
            get
            {
                if (FurnaceSupport._fixedInputs == null)
                {
                    FurnaceSupport._fixedInputs = new List<string>();
                    // String.Split neither trims nor drops pieces, so the entries keep any spaces
                    // around the commas, and consecutive commas yield empty names.
                    FurnaceSupport._fixedInputs.AddRange(RegressionBuilder.Config("fixedInputs").Split(new char[]{','}));
                }
                return FurnaceSupport._fixedInputs;
            }
        }

        public static List<string> FixedOutputs
        {
            get
            {
                if (FurnaceSupport._fixedOutputs == null)
                {
                    FurnaceSupport._fixedOutputs = new List<string>();
                    FurnaceSupport._fixedOutputs.AddRange(RegressionBuilder.Config("fixedOutputs").Split(new char[]{','}));
                }
                return FurnaceSupport._fixedOutputs;
            }
        }

        public static List<string> KeyComponents
        {
            get
            {
                if (FurnaceSupport._keyComponents == null)
                {
                    FurnaceSupport._keyComponents = new List<string>();
                    FurnaceSupport._keyComponents.AddRange(RegressionBuilder.Config("normalisationProtect").Split(new char[]{','}));
                }
                return FurnaceSupport._keyComponents;
            }
        }

        public static List<string> StandardFurnaceInputs
        {
            get
            {
                if (FurnaceSupport._standardFurnaceInputs == null)
                {
                    FurnaceSupport._standardFurnaceInputs = new List<string>();
                    // Resulting order is the fixed regression inputs, then the variable regression
                    // inputs from configuration, then every component name.
                    FurnaceSupport._standardFurnaceInputs.AddRange(RegressionInputs);
                    FurnaceSupport._standardFurnaceInputs.AddRange(RegressionBuilder.Config("variableRegressionInputs").Split(new char[]{','}));
                    FurnaceSupport._standardFurnaceInputs.AddRange(CompositionNames);
                }
                return FurnaceSupport._standardFurnaceInputs;
            }
        }

        public static List<string> StandardFurnaceOutputs
        {
            get
            {
                if (FurnaceSupport._standardFurnaceOutputs == null)
                {
                    FurnaceSupport._standardFurnaceOutputs = new List<string>();
                    // Resulting order is the fixed outputs followed by the component names.
                    FurnaceSupport._standardFurnaceOutputs.AddRange(FurnaceSupport.FixedOutputs);
                    FurnaceSupport._standardFurnaceOutputs.AddRange(CompositionNames);
                }
                return FurnaceSupport._standardFurnaceOutputs;
            }
        }

        private static ComponentList ComponentList
        {
            get
            {
                if (FurnaceSupport._components == null)
                {
                    // Built with no arguments; the component table it holds is set up by its own
                    // constructor.
                    FurnaceSupport._components = new ComponentList();
                }
                return FurnaceSupport._components;
            }
        }

        public static List<string> CompositionNames
        {
            get
            {
                if (_compositionNames == null)
                {
                    ComponentList componentList = FurnaceSupport.ComponentList;
                    // Capacity is set to the component count, because exactly one name is added
                    // per component.
                    _compositionNames = new List<string>(componentList.Components.Count);
                    for (int i = 0; i < componentList.Components.Count; i++)
                    {
                        _compositionNames.Add(componentList.Components[i].Component);
                    }
                }
                return _compositionNames;
            }
        }

        public static List<string> RegressionInputs
        {
            get
            {
                if (FurnaceSupport._fixedRegressionInputs == null)
                {
                    FurnaceSupport._fixedRegressionInputs = new List<string>();
                    FurnaceSupport._fixedRegressionInputs.AddRange(RegressionBuilder.Config("fixedRegressionInputs").Split(new char[]{','}));
                }
                return FurnaceSupport._fixedRegressionInputs;
            }
        }

        // Methods
        
        /// <summary>
        /// Calculates the HC Ratio on a molar basis: the hydrogen content, less an allowance
        /// for the oxygen in CO and CO2, divided by the carbon content
        /// </summary>
        /// <param name="compositions">Compositions</param>
        /// <returns>HC Ratio</returns>
        public static double CalculateHCRatio(List<double> compositions)
        {
            double hydrogen = 0;
            double carbon = 0;
            for (int i = 0; i < compositions.Count; i++)
            {
                // Composition i belongs to component number i + 1, so the list is read against a
                // component table that starts at 1; each amount is divided by the component's
                // molecular weight to get moles.
                ComponentEntry component = ComponentList.GetSpyroComponent(i + 1);
                double moles = compositions[i] / component.MolecularWeight;
                // One mole of CO takes 2 from the hydrogen total and one mole of CO2 takes 4,
                // before the component's own hydrogen content is added.
                if (component.Component == "CO")
                {
                    hydrogen -= 2 * moles;
                }
                else
                {
                    if (component.Component == "CO2")
                    {
                        hydrogen -= 4 * moles;
                    }
                }
                // Example: a single component with composition 16, molecular weight 16,
                // HydrogenContent 4 and CarbonContent 1 gives 1 mole, hydrogen 4 and carbon 1, so
                // the ratio is 4.
                hydrogen += moles * component.HydrogenContent;
                carbon += moles * component.CarbonContent;
            }
            // If either total is zero or negative, which includes an empty composition list, the
            // method returns 0 instead of a negative ratio or a division by zero.
            if (hydrogen <= 0 || carbon <= 0)
            {
                return 0;
            }
            return hydrogen / carbon;
        }

    }

}
