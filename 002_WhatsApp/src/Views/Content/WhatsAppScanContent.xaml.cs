/*
 * Shows scan progress, the remaining time and a stop button, all driven by dependency properties
 * that a parent binds. Each property-changed callback writes its new value straight into the named
 * XAML parts. Stopping switches the button and the status text between the scanning and stopping
 * states. Status text is looked up through the nearest BaseView ancestor, which is found only when
 * the control loads; before that, lookups return the raw key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.UI.Presentations;
using WhatsApp.Helper;


namespace WhatsApp.Views.Content
{
    /// <summary>
    /// WhatsAppScanContent.xaml 的交互逻辑
    /// </summary>
    public partial class WhatsAppScanContent : UserControl
    {
        /// <summary>
        /// The default is 0.0. The callback copies every change into the progress bar and into the
        /// percentage text beside it.
        /// </summary>
        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double), typeof(WhatsAppScanContent), new PropertyMetadata(0.0, OnProgressValuePropertyChanged));

        /// <summary>
        /// The default is a zero TimeSpan. The callback runs only when the value differs from the
        /// current one.
        /// </summary>
        public static readonly DependencyProperty RemainTimeProperty =
            DependencyProperty.Register("RemainTime", typeof(TimeSpan), typeof(WhatsAppScanContent), new PropertyMetadata(new TimeSpan(), OnRemainTimePropertyChanged));

        /// <summary>
        /// Has no callback. The command is read only when the stop button is clicked.
        /// </summary>
        public static readonly DependencyProperty StopCommandProperty =
            DependencyProperty.Register("StopCommand", typeof(System.Windows.Input.ICommand), typeof(WhatsAppScanContent), new PropertyMetadata(null));

        /// <summary>
        /// The default is false. The callback enables or disables the stop button and changes the
        /// status text.
        /// </summary>
        public static readonly DependencyProperty StoppingProperty =
            DependencyProperty.Register("Stopping", typeof(bool), typeof(WhatsAppScanContent), new PropertyMetadata(false, new PropertyChangedCallback(OnStoppingPropertyChanged)));

        private BaseView _baseView;

        public bool Stopping
        {
            get { return (bool)GetValue(StoppingProperty); }
            set { SetValue(StoppingProperty, value); }
        }

        public System.Windows.Input.ICommand StopCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(StopCommandProperty); }
            set { SetValue(StopCommandProperty, value); }
        }

        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        /// <summary>
        /// Stopping属性更改
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void OnStoppingPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var whatsAppScanContent = obj as WhatsAppScanContent;
            if (whatsAppScanContent != null)
            {
                // True disables the button and shows the stopping text. False enables the button
                // again and restores the scanning text.
                if ((bool)args.NewValue)
                {
                    whatsAppScanContent.btn_stop.IsEnabled = false;
                    // If this runs before UserControl_Loaded has found a BaseView, the text shown
                    // is the key itself.
                    whatsAppScanContent.tb_notify.Text = whatsAppScanContent.GetLanguageString("stoping_waiting");
                }
                else
                {
                    whatsAppScanContent.btn_stop.IsEnabled = true;
                    whatsAppScanContent.tb_notify.Text = whatsAppScanContent.GetLanguageString("scaning_data_show_loading");
                }
            }
        }

        /// <summary>
        /// ProgressValue属性变化
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void OnProgressValuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Any exception is swallowed, so a value that cannot be converted leaves the previous
            // bar and text in place.
            try
            {
                var whatsAppScanContent = obj as WhatsAppScanContent;
                if (whatsAppScanContent != null)
                {
                    whatsAppScanContent.PART_PB.Value = Convert.ToDouble(args.NewValue);
                    // The text is built from the bar's own Value, after the bar has coerced it
                    // into its range, and rounded to two places. For example, 45.678 shows as
                    // "45.68%".
                    whatsAppScanContent.Progress_txt.Text = Math.Round(whatsAppScanContent.PART_PB.Value, 2).ToString() + "%";
                }
            }
            catch (Exception)
            {
            }
        }

        public TimeSpan RemainTime
        {
            get { return (TimeSpan)GetValue(RemainTimeProperty); }
            set { SetValue(RemainTimeProperty, value); }
        }

        public static void OnRemainTimePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var whatsAppScanContent = obj as WhatsAppScanContent;
            if (whatsAppScanContent != null)
            {
                var t = (TimeSpan)args.NewValue;
                whatsAppScanContent.tb_remainTime.Text = t.ToString("T");
            }
        }

        /// <summary>
        /// InitializeComponent creates btn_stop, tb_notify, PART_PB and the other named parts that
        /// the static callbacks write to.
        /// </summary>
        public WhatsAppScanContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Btn停止点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_stop_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the command runs so a second click cannot send it twice. Once it has
            // run, the button is enabled again unless the scan is stopping.
            btn_stop.IsEnabled = false;
            StopCommand?.Execute(this);
            btn_stop.IsEnabled = !Stopping;
        }

        /// <summary>
        /// 动态绑定语言
        /// </summary>
        /// <param name="key">配置文件key值</param>
        /// <returns></returns>
        public string GetLanguageString(string key)
        {
            // If no BaseView ancestor is known, the key is returned unchanged, so callers always
            // get a non-empty string when they pass a non-empty key.
            var str = key;
            if (_baseView != null)
            {
                str = _baseView.GetRDString(key);
            }
            return str;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The parent is searched only here, because the control is in the visual tree only
            // once it has loaded. Until then _baseView is null.
            _baseView = VisualTreeHelperEx.GetParentObject<BaseView>(this);
            // Puts the scanning text in place now that localized lookup works. This replaces any
            // raw key written earlier by a callback.
            tb_notify.Text = GetLanguageString("scaning_data_show_loading");
        }
    }
}
