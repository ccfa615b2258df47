using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Updater.ViewModels
{
    /// <summary>
    /// Base class for all ViewModel classes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        #region Data

        private bool hasChanges;
        protected string _displayName;
        /// <summary>
        /// Stays false unless a subclass overrides ThrowOnInvalidPropertyName; the private setter
        /// is the only other way to change it.
        /// </summary>
        private bool throwOnInvalidPropertyName;

        #endregion // Data

        #region Constructor

        /// <summary>
        /// The Constructor.
        /// </summary>
        protected ViewModelBase()
        {
        }

        #endregion // Constructor

        #region DisplayName

        /// <summary>
        /// Returns the user-friendly name of this object. 
        /// Child classes can set this property to a new value, or override it to determine the value on-demand.
        /// </summary>
        public virtual string DisplayName
        {
            get { return _displayName; }
            // Only subclasses can assign the name; code outside the hierarchy can only read it.
            protected set { _displayName = value; }
        }

        /// <summary>
        /// Indicates whether this object, as represented by this ViewModel, has changes.
        /// </summary>
        public bool HasChanges
        {
            get { return hasChanges; }
            // Setting this raises no PropertyChanged event.
            set { hasChanges = value;  }
        }
        #endregion // DisplayName

        #region Debugging Aides

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real, 
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // With throwing off, an unknown name is passed over with no other report.
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName
        {
            get { return throwOnInvalidPropertyName; }
            private set { throwOnInvalidPropertyName = value; }
        }

        #endregion // Debugging Aides

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The event is null while nothing is subscribed, and raising is skipped then.
            if (this.PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, e);
            }
        }

        #endregion // INotifyPropertyChanged Members

        #region IDisposable Members

        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            // No disposed flag is kept, so OnDispose runs once for every call to Dispose,
            // including repeated calls.
            this.OnDispose();
        }

        /// <summary>
        /// Child classes can override this method to perform 
        /// clean-up logic, such as removing event handlers.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        #endregion // IDisposable Members
    }
}
