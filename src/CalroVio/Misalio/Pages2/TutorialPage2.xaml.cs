/*
 * Runs a three-slide intro screen. The view model wraps one close callback into tracked skip and
 * get-started actions. The page moves between slides through the next commands, starts at slide 1
 * whenever it appears, and logs each slide it shows.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using System;
using Utils;

namespace Misalio.Pages2
{
    public class TutorialPage2ViewModel : NotifyPropertyChanged
    {
        public System.Action Skip1Action { get; }
        public System.Action Skip2Action { get; }
        public System.Action Close3Action { get; }

        public System.Action Close { get; }

        public TutorialPage2ViewModel(System.Action close, TrackerComponent tracker)
        {
            Close = close;
            // Both skip actions get the same event name, so tracking cannot tell which slide's
            // skip was pressed.
            Skip1Action = tracker.MakeTracking("IntroSkipButtonPressed", close);
            Skip2Action = tracker.MakeTracking("IntroSkipButtonPressed", close);
            Close3Action = tracker.MakeTracking("IntroGetStartedButtonPressed", close);
        }
    }
}

namespace Misalio.Pages2
{
    public partial class TutorialPage2 : Misalio.Views.MisalioPage
    {
        readonly TrackerComponent _tracker;

        public TutorialPage2(Services.IPlatformInfo platformInfo, TrackerComponent tracker) : base(platformInfo)
        {
            _tracker = tracker;
            // This must run before the commands are set, because it creates the named controls
            // next1 and next2.
            InitializeComponent();
            next1.Command = new Microsoft.Maui.Controls.Command(() => Show(2));
            next2.Command = new Microsoft.Maui.Controls.Command(() => Show(3));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Every time the page appears it goes back to the first slide.
            Show(1);
        }

        void Show(int slide)
        {
            // For 1 to 3, exactly one slide is visible; any other number hides all three but is
            // still tracked.
            slide1.IsVisible = slide == 1;
            slide2.IsVisible = slide == 2;
            slide3.IsVisible = slide == 3;
            _tracker.TrackEvent("IntroPageShown", "page", slide);
        }
    }
}
