/*
 * Shows one backup stage with a name, a description, an image and a status indicator that spins
 * while the stage runs. Setting Status fires StatusPropertyChangedCallback, which logs the change
 * and calls SetDefaultBrush. It then starts the rotation and turns the name green for Execute, or
 * stops the rotation and turns the name dark grey for Successed. Other statuses get only the
 * SetDefaultBrush step. The rotation storyboard is built by InitRotate on the first Loaded or
 * BeginRotate, and BeginRotate and StopRotate then share it. The control binds to itself because
 * its DataContext is set to this.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using TS.UI.Presentations;

using WhatsApp.Models.BackupWhatsApp;
using WhatsApp.Helper;

namespace WhatsApp.Controls
{
    /// <summary>
    /// ProgressIndicationControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressIndicationControl : UserControl, INotifyPropertyChanged
    {
        #region DependencyProperty
        public static readonly DependencyProperty ImageDataProperty =
            DependencyProperty.Register("ImageData", typeof(BitmapImage), typeof(ProgressIndicationControl),
            new PropertyMetadata(null));

        /// <summary>
        /// With no default given, the enum property starts at its zero value, Unknown; WPF runs the
        /// callback only when the value actually changes, so setting Execute twice does not restart
        /// the rotation.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(BackupingStageStatus), typeof(ProgressIndicationControl),
            new PropertyMetadata(new PropertyChangedCallback(StatusPropertyChangedCallback)));

        public static readonly DependencyProperty ProgressNameProperty =
            DependencyProperty.Register("ProgressName", typeof(string), typeof(ProgressIndicationControl));

        public static readonly DependencyProperty ProgressDescriptionProperty =
            DependencyProperty.Register("ProgressDescription", typeof(string), typeof(ProgressIndicationControl));
        #endregion

        #region member
        /// <summary>
        /// Null until InitRotate runs; StopRotate tolerates that with the null-conditional call.
        /// </summary>
        private Storyboard storyboard = null;
        /// <summary>
        /// Captured on Loaded; SetDefaultBrush uses it only to tell whether Loaded has run.
        /// </summary>
        private Brush _defaultBrush = null;
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region construct & override
        public ProgressIndicationControl()
        {
            InitializeComponent();
            // XAML bindings resolve against this control's own properties, replacing any inherited
            // data context.
            this.DataContext = this;
        }
        #endregion

        #region Propterties
        public BitmapImage ImageData
        {
            get { return (BitmapImage)GetValue(ImageDataProperty); }
            set { SetValue(ImageDataProperty, value); }
        }
        public BackupingStageStatus Status
        {
            get { return (BackupingStageStatus)GetValue(StatusProperty); }
            // Bindings and styles write through SetValue and bypass this setter, so
            // PropertyChanged is raised only when code assigns the CLR property.
            set 
            { 
                SetValue(StatusProperty, value);
                OnPropertyChanged("Status");
            }
        }
        public string ProgressName
        {
            get { return (string)GetValue(ProgressNameProperty); }
            set { SetValue(ProgressNameProperty, value); }
        }
        public string ProgressDescription
        {
            get { return (string)GetValue(ProgressDescriptionProperty); }
            set { SetValue(ProgressDescriptionProperty, value); }
        }

        #endregion

        #region private methods
        private void InitRotate()
        {
            storyboard = new Storyboard();
            DoubleAnimation dAnimation = new DoubleAnimation();
            RotateTransform rt = new RotateTransform();
            // A fresh RotateTransform replaces whatever RenderTransform ProgressStatus had, and
            // the animation below targets its Angle.
            this.ProgressStatus.RenderTransform = rt;

            storyboard.RepeatBehavior = RepeatBehavior.Forever;
            // With a 2-second duration at twice the speed, the indicator makes one full 0 to 360
            // degree turn per second, repeating without end.
            storyboard.SpeedRatio = 2;
            
            dAnimation.From = 0;
            dAnimation.To = 360;
            dAnimation.Duration = new Duration(new TimeSpan(0, 0, 2));
            Storyboard.SetTarget(dAnimation, ProgressStatus);
            // The path resolves through the RotateTransform set above, so changing
            // ProgressStatus.RenderTransform to another transform type breaks the animation.
            Storyboard.SetTargetProperty(dAnimation, new PropertyPath("RenderTransform.Angle"));
            storyboard.Children.Add(dAnimation);
        }
        #endregion

        #region public methods
        public void BeginRotate()
        {
            if (null == storyboard)
            {
                InitRotate();
            }
            TS.UI.Presentations.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Starting it as controllable with ProgressStatus as the containing object lets
                // StopRotate later stop it with that same object.
                storyboard.Begin(this.ProgressStatus, true);
                LogHelper.WriteLog("ProgressIndicationControl.ListenStatusThread", "Begin StoryBoard");
            }
            );
            
        }
        public void StopRotate()
        {
            TS.UI.Presentations.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Nothing spins before a storyboard has been built.
                storyboard?.Stop(this.ProgressStatus);
            }
            );
        }
        public void SetDefaultBrush()
        {
            // Before Loaded has run, nothing is reset; afterwards the name takes the control's
            // Foreground.
            if(null != _defaultBrush)
            {
                this.tb_ProgressName.Foreground = this.Foreground;
            }
        }
        #endregion

        #region UserControl function
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LogHelper.WriteLog("ProgressIndicationControl.UserControl_Loaded", "begin!");
            // The storyboard is built once, here or by an earlier BeginRotate, so a later Loaded
            // keeps the one that is spinning.
            if (null == storyboard)
            {
                InitRotate();
            }
            // The brush is read after the storyboard exists, and it is read again on every Loaded.
            _defaultBrush = tb_ProgressName.Foreground;
        }

        private void UserControl_UnLoaded(object sender, RoutedEventArgs e)
        {
            LogHelper.WriteLog("ProgressIndicationControl.UserControl_UnLoaded", "begin!");
        }
        public  static void StatusPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string des = string.Format("e.OldValue is {0}, e.NewValue is {1}",e.OldValue.ToString(), e.NewValue.ToString());
            LogHelper.WriteLog("ProgressIndicationControl.StatusPropertyChangedCallback", des);
            (d as ProgressIndicationControl).SetDefaultBrush();

            BackupingStageStatus backupingStatus = (BackupingStageStatus)e.NewValue;
            if (BackupingStageStatus.Execute == backupingStatus)
            {
                (d as ProgressIndicationControl).BeginRotate();
                // Green for the running stage.
                var color = Color.FromRgb(107, 179, 24);
                (d as ProgressIndicationControl).tb_ProgressName.Foreground = new SolidColorBrush(color);
            }
            else if(BackupingStageStatus.Successed == backupingStatus)
            {
                (d as ProgressIndicationControl).StopRotate();
                // Dark grey for a finished stage.
                var color = Color.FromRgb(51, 51, 51);
                (d as ProgressIndicationControl).tb_ProgressName.Foreground = new SolidColorBrush(color);
            }
        }
        #endregion
    }
}
