/*
 * A five-star rating panel that reports the chosen rating through bindable callbacks and then
 * hides itself. Tapping a star records a count from 1 to 5, paints the stars up to it gold and the
 * rest grey, and enables the submit button. Submit sends a count of 5 to ReviewGoodAction and 1 to
 * 4 to ReviewBadAction. The not-now button calls ReviewNotNowAction and hides the panel.
 * InitializeComponent must run before star1 to star5 are gathered, since it is what sets those
 * named XAML fields.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Utils;

namespace Misalio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewBox : ContentView
    {
        /// <summary>
        /// Bindable so the owning page can supply the callbacks from XAML bindings or code.
        /// </summary>
        public static readonly BindableProperty ReviewGoodActionProperty =
            BindableProperty.Create(
                "ReviewGoodAction",
                typeof(Action<int>),
                typeof(ReviewBox));
        public static readonly BindableProperty ReviewBadActionProperty =
            BindableProperty.Create(
                "ReviewBadAction",
                typeof(Action<int>),
                typeof(ReviewBox));
        public static readonly BindableProperty ReviewNotNowActionProperty =
            BindableProperty.Create(
                "ReviewNotNowAction",
                typeof(Action),
                typeof(ReviewBox));
        public Action<int> ReviewGoodAction
        {
            get { return (Action<int>)GetValue(ReviewGoodActionProperty); }
            set { SetValue(ReviewGoodActionProperty, value); }
        }
        public Action<int> ReviewBadAction
        {
            get { return (Action<int>)GetValue(ReviewBadActionProperty); }
            set { SetValue(ReviewBadActionProperty, value); }
        }
        public Action ReviewNotNowAction
        {
            get { return (Action)GetValue(ReviewNotNowActionProperty); }
            set { SetValue(ReviewNotNowActionProperty, value); }
        }
        private readonly Image[] _stars;
        /// <summary>
        /// Stays 0 until the first star tap, then holds 1 to 5.
        /// </summary>
        private int _starsSelected;
        public ReviewBox()
        {
            InitializeComponent();
            _stars = new[] { star1, star2, star3, star4, star5 };
            for (var i = 0; i < _stars.Length; ++i)
            {
                // Per-iteration copy: capturing i directly would give every lambda the final value
                // 5, which is out of range for _stars.
                var starIndex = i;
                _stars[i].AddTapAction(() => StarTapped(starIndex));
            }
            notNowButton.Command = new Command(NotNowTapped);
            submitButton.Command = new Command(SubmitTapped);
        }
        private void NotNowTapped()
        {
            Utils.Actions.TryInvoke(ReviewNotNowAction);
            IsVisible = false;
        }
        private void SubmitTapped()
        {
            // Zero means no star was tapped yet, so submit is ignored and the panel stays visible.
            if (_starsSelected <= 0)
            {
                return;
            }
            // For example, three stars calls ReviewBadAction with 3.
            if (_starsSelected < 5)
            {
                Utils.Actions.TryInvoke(ReviewBadAction, _starsSelected);
            }
            else
            {
                Utils.Actions.TryInvoke(ReviewGoodAction, _starsSelected);
            }
            IsVisible = false;
        }
        private void StarTapped(int starIndex)
        {
            // Tapping the third star (index 2) stores 3, turns indexes 0 to 2 gold and indexes 3
            // and 4 grey.
            _starsSelected = starIndex + 1;
            for (var i = 0; i <= starIndex; ++i)
            {
                _stars[i].SetResource("ui2.rate_star_gold.png");
            }
            for (var i = starIndex + 1; i < _stars.Length; ++i)
            {
                _stars[i].SetResource("ui2.rate_star_grey.png");
            }
            submitButton.IsEnabled = true;
        }
    }
}
