/*
 * Immutable log entry that holds its text, its severity and the local time it was created, and
 * maps the severity to a display brush.
 */
using System;
using System.Windows.Media;

namespace ESOTradeDesktop
{
    public class ConsoleMessage
    {
        public ConsoleMessage(String text, MessageType type)
        {
            this.Text = text;
            this.MessageType = type;
            // Captured once at construction as a short time string, so it shows when the entry was
            // created, not when it is displayed.
            this.Time = DateTime.Now.ToShortTimeString();
        }

        public String Text
        { get; private set; }
        public MessageType MessageType
        { get; private set; }
        public String Time
        { get; private set; }
        public SolidColorBrush Color
        {
            get
            {
                switch (MessageType)
                {
                    case MessageType.Success:
                        return Brushes.ForestGreen;
                    case MessageType.Warning:
                        return Brushes.Orange;
                    case MessageType.Error:
                        return Brushes.Red;
                    case MessageType.Info:
                    // Normal has no case of its own, so Normal, Info and any undefined value all
                    // render in WhiteSmoke.
                    default:
                        return Brushes.WhiteSmoke;
                }
            }
        }
    }
}
