using System;
using System.ComponentModel;

namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// Since string doesn't support notify (value change events) this class is used instead
    /// </summary>
    public class ObservableErrorMessage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        //--------------------

        private string _error_message = "";

        public string value
        {
            set
            {
                lock (the_mutex) 
                {
                    // Equal text raises nothing, so setting the same message twice notifies bound
                    // views once.
                    if (this._error_message != value) 
                    {
                        this._error_message = value;

                        // The handler is copied before the null check so that an unsubscribe from
                        // another thread cannot leave a null delegate to call.
                        var handler = this.PropertyChanged;
                        
                        if (handler != null)
                            handler(this, new PropertyChangedEventArgs("value")); //It will pass the string where it is binded to this object
                    }
                }
            }
            get
            {
                lock (the_mutex) 
                {
                    return this._error_message;
                }
            }
        }

        /// <summary>
        /// Handlers run while this lock is held; reading value from a handler on the same thread
        /// works because the lock is reentrant.
        /// </summary>
        object the_mutex = new Object();
    }
}
