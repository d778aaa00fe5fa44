using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace NorthernLights.Controls
{
    /// <summary>
    /// Custom Control for ProgressBar
    /// </summary>
    public class MyPerformanceProgressBar : PerformanceProgressBar
    {
        #region Dependency Properties


        /// <summary>
        /// Defaults to false, so the animation stays off until IsBusy is set; the callback runs
        /// only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
        DependencyProperty.Register(
          "IsBusy",
          typeof(bool),
          typeof(MyPerformanceProgressBar),
          new PropertyMetadata(false, IsBusyChanged));


        /// <summary>
        /// Gets or sets the busy status of this control in association with
        /// a PhoneApplicationPage
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return (bool)GetValue(IsBusyProperty);
            }

            set
            {
                this.SetValue(IsBusyProperty, value);
            }
        }




        /// <summary>
        /// React to changes of the IsBusy property.
        /// </summary>
        private static void IsBusyChanged(
          DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // The callback is static, so the instance is recovered from sender; anything else is
            // ignored.
            var ppb = sender as MyPerformanceProgressBar;
            if (ppb != null)
            {
                // The change is queued on the control's dispatcher rather than applied inline, so
                // IsIndeterminate is set on the interface thread even when IsBusy is changed from
                // background work.
                ppb.Dispatcher.BeginInvoke(
                  () => ppb.IsIndeterminate = (bool)args.NewValue);
            }
        }




        #endregion

    }


}
