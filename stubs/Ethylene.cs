// Stand-in for the maker's furnace program libraries (BelneLia.Ethylene and BelneLia.Ethylene.Common),
// which are not to be had: the message log, the progress dialog, the help viewer hook and the
// feed component table, with only the members this library calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelneLia.Ethylene
{
    public enum MessageType
    {
        Input,
        Error,
        Debug,
        Information,
        Panic,
        Warning,
        Trace,
        Normal,
        Status,
        StatusClear,
        Detail,
        Info
    }

    /// <summary>
    /// A log that takes typed messages.
    /// </summary>
    public interface IMessage
    {
        void Log(MessageType messageType, string message);
    }
}

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// A progress dialog that counts steps and can be cancelled.
    /// </summary>
    public interface IProgressDialog
    {
        bool CanCancel { get; set; }
        bool Canceled { get; set; }
        void IncrementProgress(string text);
        void IncrementProgress();
        void SetSecondaryText(string text);
    }

    public static class MessageExtensions
    {
        private class NullMessage : IMessage
        {
            public void Log(MessageType messageType, string message)
            {
            }
        }

        /// <summary>
        /// The log itself, or a log that drops every message when there is none.
        /// </summary>
        public static IMessage ValidMessage(this IMessage log)
        {
            return log ?? new NullMessage();
        }
    }

    /// <summary>
    /// Plain stand-in for the host program's help viewer: it shows the topic name when help is
    /// asked for.
    /// </summary>
    public static class ECHelpSupport
    {
        public static void SetConfigHelpTopic(Form form, string topic)
        {
        }

        public static void ShowConfigHelpTopic(Form form, string topic)
        {
            MessageBox.Show(form, topic, "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    public class ComponentEntry
    {
        public ComponentEntry(string component, int carbon, int hydrogen, int oxygen)
        {
            Component = component;
            CarbonContent = carbon;
            HydrogenContent = hydrogen;
            MolecularWeight = 12.011 * carbon + 1.008 * hydrogen + 15.999 * oxygen;
        }

        public string Component { get; private set; }
        public double MolecularWeight { get; private set; }
        public int HydrogenContent { get; private set; }
        public int CarbonContent { get; private set; }
    }

    /// <summary>
    /// The feed and product components, numbered from 1 in list order.
    /// </summary>
    public class ComponentList
    {
        private readonly List<ComponentEntry> _components = new List<ComponentEntry>
        {
            new ComponentEntry("H2", 0, 2, 0),
            new ComponentEntry("CH4", 1, 4, 0),
            new ComponentEntry("C2H2", 2, 2, 0),
            new ComponentEntry("C2H4", 2, 4, 0),
            new ComponentEntry("C2H6", 2, 6, 0),
            new ComponentEntry("C3H4", 3, 4, 0),
            new ComponentEntry("C3H6", 3, 6, 0),
            new ComponentEntry("C3H8", 3, 8, 0),
            new ComponentEntry("C4H6", 4, 6, 0),
            new ComponentEntry("C4H8", 4, 8, 0),
            new ComponentEntry("IC4H10", 4, 10, 0),
            new ComponentEntry("NC4H10", 4, 10, 0),
            new ComponentEntry("C5H10", 5, 10, 0),
            new ComponentEntry("IC5H12", 5, 12, 0),
            new ComponentEntry("NC5H12", 5, 12, 0),
            new ComponentEntry("C6H6", 6, 6, 0),
            new ComponentEntry("NC6H14", 6, 14, 0),
            new ComponentEntry("C7H8", 7, 8, 0),
            new ComponentEntry("NC7H16", 7, 16, 0),
            new ComponentEntry("C8H10", 8, 10, 0),
            new ComponentEntry("NC8H18", 8, 18, 0),
            new ComponentEntry("NC10H22", 10, 22, 0),
            new ComponentEntry("CO", 1, 0, 1),
            new ComponentEntry("CO2", 1, 0, 2),
        };

        public List<ComponentEntry> Components { get { return _components; } }

        public ComponentEntry GetSpyroComponent(int number)
        {
            return _components[number - 1];
        }
    }
}
