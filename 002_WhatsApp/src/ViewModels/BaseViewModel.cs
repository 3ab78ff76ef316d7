/*
 * Base view model that raises property change notifications for data binding and supplies empty
 * virtual lifecycle hooks for derived view models to override.
 */
namespace WhatsApp.ViewModels
{
    #region Using Directives

    using System.ComponentModel;

    #endregion
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Fields

        protected string softwareName = string.Empty;

        #endregion

        #region Constructor

        public BaseViewModel()
        {
            // Navigation starts enabled; derived view models can clear it.
            this.CanNavigate = true;
            this.softwareName = "UltData - Android Data Recovery";
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached, so with no subscribers nothing
        /// happens.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Properties

        public bool CanNavigate { get; set; }

        #endregion

        #region Methods

        public virtual void OnActive() { }

        /// <summary>
        /// The default returns false; overrides supply their own result.
        /// </summary>
        public virtual bool OnClosing() { return false; }

        public virtual void OnDeactive() { }

        public virtual void OnViewLoad(object view) { }

        #endregion
    }
}
