using Misalio.Components;
using Misalio.Main.View;
using Misalio.Main.ViewModel;
using MisalioViews;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using ScreenLib;
using System;
using Utils;
using XmlTools;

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
            Skip1Action = tracker.MakeTracking("IntroSkipButtonPressed", close);
            Skip2Action = tracker.MakeTracking("IntroSkipButtonPressed", close);
            Close3Action = tracker.MakeTracking("IntroGetStartedButtonPressed", close);
        }
    }
}
