/*
 * Holds the target string a web view page should show, received as navigation data, plus a
 * bindable navigation status, and offers a back command that pops the page. Both properties notify
 * bindings only when set through their setters.
 */
using System;
using Xamarin.Forms;
using FenreTia.Services;
using FenreTia.Helpers;
using Xamarin.Forms.Maps;
using FenreTia.Pages;
using Plugin.Clipboard;
using Xamarin.Essentials;

namespace FenreTia.PageModels
{
	public class WebViewPageModel : BasePageModel
	{
        #region Private properties
        private string _clickTarget;
        private string _navigationStatus;
        #endregion

        #region Public properties

        public string ClickTarget
        {
            get { return _clickTarget; }
            set
            {
                _clickTarget = value;
                RaisePropertyChanged(nameof(ClickTarget));
            }
        }

        public string NavigationStatus
        {
            get { return _navigationStatus; }
            set
            {
                _navigationStatus = value;
                RaisePropertyChanged(nameof(NavigationStatus));
            }
        }
        #endregion

        #region Contructor
        public WebViewPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices) : base(restServices, dataServices, cacheServices)
        {
            this.BackCommand = new Command(async () => await this.CoreMethods.PopPageModel());
        }
        #endregion

        #region Presentation logic
        public override void Init(object initData)
        {
            base.Init(initData);
            // Writes the field rather than ClickTarget, so no PropertyChanged is raised; bindings
            // see the value when they first read it. A non-string initData makes the cast throw,
            // and null leaves the target null.
            _clickTarget = (string)initData;
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Called when view is appearing
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Adds nothing beyond the base appearing behaviour.
            base.ViewIsAppearing(sender, e);

        }
        #endregion
    }
}
