/*
 * Runs a five-slide carousel that moves frames sideways by animating their margins and keeps five
 * radio buttons in step. A timer advances one slide every five seconds and stops at the last
 * slide, and any manual choice also stops it. Every change goes through SelectedSlide, which picks
 * the swipe direction, animates both frames and then checks the matching radio button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace install.Views.Controls
{
    /// <summary>
    /// Interaction logic for Slider.xaml
    /// </summary>
    public partial class Slider
    {

        private System.Windows.Threading.DispatcherTimer timer;

        int slideIntervalMs = 5000;
        int currentIndex = 0;
        /// <summary>
        /// Number of slides, not the highest index: valid indexes are 0 to 4, and this is the
        /// modulus for wrapping.
        /// </summary>
        int slideCount = 5;
        int durationAnimationMs = 680;

        public Slider()
        {
            InitializeComponent();

            // currentIndex is already 0, so this returns early without animating; the radio update
            // then checks the first button.
            SelectedSlide = 0;
            UpdateRadioButtonSelection();

            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = System.TimeSpan.FromMilliseconds(slideIntervalMs);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object? sender, System.EventArgs e)
        {
            MoveNext();

            // Automatic play runs once: starting at 0, ticks at 5, 10, 15 and 20 seconds reach
            // index 4, where the timer stops instead of wrapping to 0.
            if (currentIndex == slideCount - 1)
            {
                timer.Stop();
            }
        }



        public int SelectedSlide
        {
            get => currentIndex;
            set
            {
                // Ends the loop from UpdateRadioButtonSelection: checking a radio raises
                // RadioButton_Checked, which sets the same index again; currentIndex is stored
                // before that update, so the repeat returns here.
                if (currentIndex == value)
                    return;

                Grid oldFrame = GetSlideByIndex(currentIndex);
                Grid newFrame = GetSlideByIndex(value);

                // A higher index swipes left and a lower one right, so wrapping from 4 to 0 brings
                // the new frame in from the left.
                if (currentIndex < value)
                {
                    SwipeLeftAnimation(oldFrame, newFrame);
                }
                else
                {
                    SwipeRightAnimation(oldFrame, newFrame);
                }

                currentIndex = value;

                UpdateRadioButtonSelection();
            }
        }
        

        private void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Fires both for user checks and for checks made by UpdateRadioButtonSelection; the
            // button name maps to slides 0 to 4.
            if (sender is RadioButton button && button.IsChecked == true)
            {
                switch (button.Name)
                {
                    case "radioButton1":
                        SelectedSlide = 0;
                        break;
                    case "radioButton2":
                        SelectedSlide = 1;
                        break;
                    case "radioButton3":
                        SelectedSlide = 2;
                        break;
                    case "radioButton4":
                        SelectedSlide = 3;
                        break;
                    case "radioButton5":
                        SelectedSlide = 4;
                        break;
                }
            }
        }

        private void RadioButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checked performs the slide change; this only ends automatic play.
            timer.Stop();
        }

        private void UpdateRadioButtonSelection()
        {
            // Установка выбранной радиокнопки в зависимости от текущего слайда
            switch (SelectedSlide)
            {
                case 0:
                    radioButton1.IsChecked = true;
                    break;
                case 1:
                    radioButton2.IsChecked = true;
                    break;
                case 2:
                    radioButton3.IsChecked = true;
                    break;
                case 3:
                    radioButton4.IsChecked = true;
                    break;
                case 4:
                    radioButton5.IsChecked = true;
                    break;
            }
        }

        private void SwipeLeftAnimation(Grid oldFrame, Grid newFrame)
        {
            // The old frame ends one container width plus 200 to the left, with the right margin
            // mirrored so its size stays unchanged; at 600 wide it ends at margins -800 and 800.
            var oldAnimation = new ThicknessAnimation
            {
                Duration = System.TimeSpan.FromMilliseconds(durationAnimationMs),
                From = new Thickness(0, 0, 0, 0),
                To = new Thickness(-slideContainer.ActualWidth - 200, 0, slideContainer.ActualWidth + 200, 0),
                FillBehavior = FillBehavior.HoldEnd,
            };

            var newAnimation = new ThicknessAnimation
            {
                Duration = System.TimeSpan.FromMilliseconds(durationAnimationMs),
                From = new Thickness(slideContainer.ActualWidth + 200, 0, -slideContainer.ActualWidth - 200, 0),
                To = new Thickness(0, 0, 0, 0),
                FillBehavior = FillBehavior.HoldEnd,
            };

            // Both animations start together, so the old frame leaves as the new one enters;
            // HoldEnd keeps the final margins until a later animation replaces them.
            oldFrame.BeginAnimation(MarginProperty, oldAnimation);
            newFrame.BeginAnimation(MarginProperty, newAnimation);
        }

        private void SwipeRightAnimation(Grid oldFrame, Grid newFrame)
        {
            var oldAnimation = new ThicknessAnimation
            {
                Duration = System.TimeSpan.FromMilliseconds(durationAnimationMs),
                From = new Thickness(0, 0, 0, 0),
                To = new Thickness(slideContainer.ActualWidth + 200, 0, -slideContainer.ActualWidth - 200, 0),
                FillBehavior = FillBehavior.HoldEnd,
            };

            var newAnimation = new ThicknessAnimation
            {
                Duration = System.TimeSpan.FromMilliseconds(durationAnimationMs),
                From = new Thickness(-slideContainer.ActualWidth - 200, 0, slideContainer.ActualWidth + 200, 0),
                To = new Thickness(0, 0, 0, 0),
                FillBehavior = FillBehavior.HoldEnd,
            };

            oldFrame.BeginAnimation(MarginProperty, oldAnimation);
            newFrame.BeginAnimation(MarginProperty, newAnimation);
        }

        private Grid GetSlideByIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return Item1;
                case 1:
                    return Item2;
                case 2:
                    return Item3;
                case 3:
                    return Item4;
                case 4:
                    return Item5;
                // Indexes outside 0 to 4 give null; callers only pass values kept in range by the
                // modulo and the radio mapping.
                default:
                    return null;
            }
        }

        private void MoveNext()
        {
            // Wraps past the last slide, for example (4 + 1) % 5 = 0.
            SelectedSlide = (currentIndex + 1) % slideCount;
        }

        private void MovePrevious()
        {
            // Adding slideCount keeps the dividend non-negative: from 0, (0 - 1 + 5) % 5 = 4.
            SelectedSlide = (currentIndex - 1 + slideCount) % slideCount;
        }

        private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            timer.Stop();
            MoveNext();
        }

        private void PreviousButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            timer.Stop();
            MovePrevious();
        }



    }
}
