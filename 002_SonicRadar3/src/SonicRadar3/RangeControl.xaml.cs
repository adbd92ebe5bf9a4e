/*
 * A numeric spinner keeps Value between Min and Max and can show it on a second scale from UserMin
 * to UserMax. Values live in dependency properties. Changes to Value, Min, Max or Step go through
 * OnValueChanged, which raises ValueChanged and a DisplayedValue notification for the bound label.
 * The increment and decrement buttons snap Value onto the grid Min + k·step, then clamp it to the
 * range, and GetDisplayedStep converts the step whenever the user scale is active.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
namespace SonicRadar3
{
    public partial class RangeControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// All four share one callback, so ValueChanged also fires for changes to Min, Max and
        /// Step, carrying those properties' old and new values.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeControl), new UIPropertyMetadata(0.0, OnValueChanged));
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(double), typeof(RangeControl), new UIPropertyMetadata(0.0, OnValueChanged));
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(double), typeof(RangeControl), new UIPropertyMetadata(1.0, OnValueChanged));
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(RangeControl), new UIPropertyMetadata(0.1, OnValueChanged));

        /// <summary>
        /// Registered without a change callback, so only the CLR setters below refresh
        /// DisplayedValue.
        /// </summary>
        public static readonly DependencyProperty UserMinProperty = DependencyProperty.Register("UserMin", typeof(double?), typeof(RangeControl));
        public static readonly DependencyProperty UserMaxProperty = DependencyProperty.Register("UserMax", typeof(double?), typeof(RangeControl));
       
      
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set 
            { 
                SetValue(ValueProperty, value);
                // The label binds to DisplayedValue. A binding or style that sets the dependency
                // property bypasses this setter; OnValueChanged raises the notification then.
                OnPropertyChanged("DisplayedValue");
            }
        }
        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set 
            { 
                SetValue(MinProperty, value);
                OnPropertyChanged("DisplayedValue");
            }
        }
        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set
            {
                SetValue(MaxProperty, value);
                OnPropertyChanged("DisplayedValue");
            }
        }
        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set
            {
                SetValue(StepProperty, value);
                OnPropertyChanged("DisplayedValue");
            }
        }

        public double? UserMin
        {
            get { return (double?)GetValue(UserMinProperty); }
            set 
            { 
                SetValue(UserMinProperty, value);
                OnPropertyChanged("DisplayedValue");
            }
        }
        public double? UserMax
        {
            get { return (double?)GetValue(UserMaxProperty); }
            set 
            { 
                SetValue(UserMaxProperty, value);
                OnPropertyChanged("DisplayedValue");
            }
        }

        /// <summary>
        /// Example: with Min 0, Max 1, UserMin 0, UserMax 100 and Value 0.25, the label shows 25.
        /// </summary>
        public double DisplayedValue
        {
            get { return GetDisplayedValue(Value); }
        }

        /// <summary>
        /// Both bounds must be set. If either is null, values and steps are used unscaled.
        /// </summary>
        public bool HasUserMinMax
        {
            get
            {
                return UserMin != null && UserMax != null;
            }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public RangeControl()
        {
            InitializeComponent();
            // Self DataContext lets the XAML bind directly to DisplayedValue and the range
            // properties.
            DataContext = this;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeControl ctrl = d as RangeControl;

            if (ctrl != null)
            {
                double value = (double)e.NewValue;
                double previousValue = (double)e.OldValue;
             

                if (ctrl.ValueChanged != null)
                {
                    ctrl.ValueChanged(d,
                        new RoutedPropertyChangedEventArgs<double>(previousValue, value));
                }
                ctrl.OnPropertyChanged("DisplayedValue");
            }
            
        }

        private void DecrementButton_Click(object sender, RoutedEventArgs e)
        {
            double step = GetDisplayedStep(Step);

            // modulo is how far Value sits above the grid point below it. Example: Min 0, step
            // 0.1, Value 0.25 gives (int)2.5 = 2, so modulo is 0.25 − 0.2 = 0.05. That value moves
            // Value down to 0.2, while a Value already on the grid drops a whole step.
            double modulo = Value - Min - (double)((int)((Value - Min) / step)) * step;

            //Because of double precision issues
            if (modulo < step * step)
                Value -= step;
            else
                Value -= modulo;

            //Just a precaution
            if (Value - Min < step * step)
                Value = Min;

            //Just a precaution
            Value = Math.Max(Min, Value);
            // Only assignments that actually change Value fire OnValueChanged, so a click can
            // raise ValueChanged more than once.
            Value = Math.Min(Max, Value);
        }

        private void IncrementButton_Click(object sender, RoutedEventArgs e)
        {
            double step = GetDisplayedStep(Step);

            // Same grid offset as in DecrementButton_Click.
            double modulo = Value - Min - (double)((int)((Value - Min) / step)) * step;

            // Because of double precision issues
            if (step - modulo < step * step)
                modulo = 0;

            // Example: Value 0.25, step 0.1, modulo 0.05 gives 0.3. Value 0.19999 has its modulo
            // zeroed above, so it becomes 0.29999 instead of 0.2.
            Value = Value + step - modulo;

            // The clamp keeps the result inside [Min, Max], so the last step stops at Max.
            Value = Math.Max(Min, Value);
            Value = Math.Min(Max, Value);
        }

        private double GetDisplayedValue(double realValue)
        {
            if (HasUserMinMax)
            {
                double userMin = (double)UserMin;
                double userRange = (double)UserMax - userMin;

                // Linear map from [Min, Max] onto [UserMin, UserMax]. When Max equals Min, the
                // division yields NaN or infinity.
                return ((realValue - Min) / (Max - Min)) * userRange + (double)UserMin;
            }

            return realValue;
        }

        /// <summary>
        /// Inverse of GetDisplayedValue. Example: with the scales above, 25 maps back to 0.25.
        /// </summary>
        private double GetRealValue(double displayedValue)
        {
            if (HasUserMinMax)
            {
                double userMin = (double)UserMin;
                double userRange = (double)UserMax - userMin;

                double normalisedValue = ((displayedValue - userMin) / userRange);

                return Min + normalisedValue * (Max - Min);
            }

            return displayedValue;
        }

        private double GetDisplayedStep(double step)
        {
            if (HasUserMinMax)
            {
                double range = Max - Min;
                double userRange = (double)UserMax - (double)UserMin;
             
               // Turns a step given on the user scale into one on the real scale. Example: Step 5
               // with a user range of 100 and a real range of 1 gives 0.05.
               return step * range / userRange;
            }

            return step;
        }
       
        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
    }
}
