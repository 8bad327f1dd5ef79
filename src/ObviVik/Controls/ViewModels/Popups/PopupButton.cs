/*
 * Describes one popup button by its position, label and command.
 */
using System.Windows.Input;

namespace ObviVik.Controls.ViewModels.Popups
{
    public class PopupButton
    {
        public PopupButton(int index, string text, ICommand command)
        {
            Index = index;
            Text = text;
            Command = command;
        }

        public int Index { get; }
        public string Text { get; }
        public ICommand Command { get; }

        /// <summary>
        /// Index -1 marks that no button was chosen; each read builds a new instance, so compare
        /// Index rather than references.
        /// </summary>
        public static PopupButton Default => new PopupButton(-1, "", null);
    }
}
