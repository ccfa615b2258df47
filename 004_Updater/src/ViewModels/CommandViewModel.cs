using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Updater.ViewModels
{
    /// <summary>
    /// Represents a command displayed in the user interface.
    /// </summary>
    public class CommandViewModel : ViewModelBase
    {
        private string _tag;

        #region Public Members

        /// <summary>
        /// Initializes new instance
        /// </summary>
        public CommandViewModel(string displayName, ICommand command)
            : this(displayName, "", command)
        {

        }

        /// <summary>
        /// Initializes new instance
        /// </summary>
        public CommandViewModel(string displayName, string tag, ICommand command)
        {
            // A command is required. A null one throws before any field is assigned, so no
            // half-built instance escapes.
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            _displayName = displayName;
            _tag = tag;
            Command = command;
        }

        /// <summary>
        /// Gets the command to invoke when this command is invoked from the UI.
        /// </summary>
        public ICommand Command
        {
            get;
            // The private setter keeps the command fixed once the constructor has set it.
            private set;
        }

        /// <summary>
        /// Gets a string representing the command.
        /// </summary>
        public string Label
        {
            // Label, Content and Text all read and write the same caption field, so a change made
            // through any one of them is seen through the other two.
            get { return _displayName; }
            set
            {
                // String inequality compares by value, so assigning the same text again raises no
                // change notice.
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("Label");
                    OnPropertyChanged("Content");
                    OnPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// Gets a string representing the command.
        /// </summary>
        public string Content
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("Label");
                    OnPropertyChanged("Content");
                    OnPropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// Gets a string representing the command.
        /// </summary>
        public string Text
        {
            get { return _displayName; }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("Label");
                    OnPropertyChanged("Content");
                    OnPropertyChanged("Text");
                }
            }
        }

        public string Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        #endregion
    }
}
