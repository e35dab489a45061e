/*
 * A menu entry for data binding that is itself a bindable collection of MenuItemVM, so submenus
 * nest as a tree of the same type. Its text, tooltip, tag and command are all fixed at
 * construction.
 */
using Caliburn.Micro;
using Netperf_UI.Aspects;
using Netperf_UI.Utilities;
using System;
using System.Diagnostics.Contracts;
using System.Windows.Input;

namespace Netperf_UI.ViewModels
{
    [IgnorePropertyChanged]
    public class MenuItemVM : BindableCollection<MenuItemVM>
    {
        public string Text { get; private set; }

        public object Tag { get; private set; }

        public string ToolTipText { get; private set; }

        public ICommand ClickCommand { get; private set; }

        public MenuItemVM(string text, string tooltip = null, object tag = null, Action<object> onClick = null, Func<object, bool> canClick = null)
        {
            Contract.Requires(!String.IsNullOrEmpty(text));
            Text = text;
            ToolTipText = tooltip;
            Tag = tag;
            // Without an onClick handler, ClickCommand stays null and the item has no command;
            // canClick is then ignored.
            if (onClick != null)
            {
                ClickCommand = new DelegateCommand(onClick, canClick, false);
            }
        }
    }
}
