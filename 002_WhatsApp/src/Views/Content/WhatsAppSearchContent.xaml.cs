/*
 * Provides a search box and a filter combo box for scanned message data, and passes the user's
 * choices to commands bound by a parent. Searches run from the button or the Return key with the
 * lower-cased text. A change of filter sends "all", "deleted" or "exist" to
 * ChangeFilterDataCommand. When the box becomes empty, the clearUpSearchedDataEventHandler
 * delegate is raised. The filter labels are filled once on load from a SessionClassification
 * DataContext, with text found through the nearest BaseView ancestor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TS.UI.Presentations;
using WhatsApp.Views;
using WhatsApp.Helper;

namespace WhatsApp.Views.Content
{
    /// <summary>
    /// WhatsAppSearchContent.xaml 的交互逻辑
    /// </summary>
    /// 
    public delegate void ClearUpSearchedDataEvent(object sender, ClearUpSearchedDataEventArgs e);

    /// <summary>
    /// Carries the search box text at the moment it is raised. As raised in this file, that text is
    /// always null or empty.
    /// </summary>
    public class ClearUpSearchedDataEventArgs : EventArgs
    {
        public string text = string.Empty;
    }

    public partial class WhatsAppSearchContent : UserControl
    {
        public static readonly DependencyProperty ChangeFilterDataCommandProperty = DependencyProperty.Register("ChangeFilterDataCommand", typeof(System.Windows.Input.ICommand), typeof(WhatsAppSearchContent), new PropertyMetadata(null));
        public static readonly DependencyProperty SearchCommandProperty = DependencyProperty.Register("SearchCommand", typeof(System.Windows.Input.ICommand), typeof(WhatsAppSearchContent), new PropertyMetadata(null));
        /// <summary>
        /// The default is false. The callback shows or hides cb_change, and it runs only when the
        /// value actually changes.
        /// </summary>
        public static readonly DependencyProperty ShowFilterProperty =
            DependencyProperty.Register("ShowFilter", typeof(Boolean), typeof(WhatsAppSearchContent), new PropertyMetadata(false, new PropertyChangedCallback(ShowFilterPropertyChanged)));
        private BaseView _baseView;
        /// <summary>
        /// This is a public delegate field, not an event, so outside code may replace or invoke it
        /// directly. It is called only from Tb_searchKey_TextChanged.
        /// </summary>
        public ClearUpSearchedDataEvent clearUpSearchedDataEventHandler;

        public WhatsAppSearchContent()
        {
            InitializeComponent();

            // Sets the first visibility of the combo box from LanguageHelper. A later change to
            // ShowFilter overrides it, but setting ShowFilter to false while it is already false
            // does not.
            if (LanguageHelper.IsShowCombox)
            {
                cb_change.Visibility = Visibility.Visible;
            }
            else
            {
                cb_change.Visibility = Visibility.Collapsed;
            }
        }

        #region  绑定属性

        public bool ShowFilter
        {
            get
            {
                return (bool)GetValue(ShowFilterProperty);
            }
            set { SetValue(ShowFilterProperty, value); }
        }

        public System.Windows.Input.ICommand ChangeFilterDataCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ChangeFilterDataCommandProperty); }
            set { SetValue(ChangeFilterDataCommandProperty, value); }

        }

        public System.Windows.Input.ICommand SearchCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }

        }

        private static void ShowFilterPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var searchContent = obj as WhatsAppSearchContent;
            if ((bool)args.NewValue)
            {
                searchContent.cb_change.Visibility = Visibility.Visible;
            }
            else
            {
                searchContent.cb_change.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _baseView = VisualTreeHelperEx.GetParentObject<BaseView>(this);
            if (DataContext != null)
            {
                // The labels are filled only when DataContext is a SessionClassification, and only
                // once on load. Later changes to the counts are not shown. Each label string takes
                // its count as the {0} argument.
                if (DataContext is Models.SessionClassification sc)
                {
                    cbItem_all.Content = string.Format(GetLanguageString("scaning_data_show_all_data"), sc.AllMessageCount);
                    cbItem_delete.Content = string.Format(GetLanguageString("scaning_data_show_deleted_data"), sc.DeletedMessageCount);
                    cbItem_exist.Content = string.Format(GetLanguageString("scaning_data_show_existing_data"), sc.ExistMessageCount);
                }
            }
        }

        #region 事件处理
        private void Btn_search_Click(object sender, RoutedEventArgs e)
        {
            // The command gets the text lower-cased with the current culture, so "Hello" is sent
            // as "hello". The else branch passes a null text through unchanged.
            if (tb_searchKey.Text != null)
            {
                SearchCommand?.Execute(tb_searchKey.Text.ToLower());
            }
            else
            {
                SearchCommand?.Execute(tb_searchKey.Text);
            }
        }

        private void Tb_searchKey_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search. It sends the same argument as the search
            // button.
            if (e.Key == Key.Return)
            {
                if (tb_searchKey.Text != null)
                {
                    SearchCommand?.Execute(tb_searchKey.Text.ToLower());
                }
                else
                {
                    SearchCommand?.Execute(tb_searchKey.Text);
                }
            }
        }

        /// <summary>
        /// 过滤数据修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cb_change_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 sends "all" and index 1 sends "deleted". Any other index, including -1 when
            // nothing is selected, sends "exist".
            if (this.cb_change.SelectedIndex == 0)
            {
                ChangeFilterDataCommand?.Execute("all");
            }
            else if (this.cb_change.SelectedIndex == 1)
            {
                ChangeFilterDataCommand?.Execute("deleted");
            }
            else
            {
                ChangeFilterDataCommand?.Execute("exist");
            }

        }
        #endregion

        /// <summary>
        /// combox默认值初始化
        /// </summary>
        public void Cb_change_ResetSelection()
        {
            cb_change.SelectedIndex = 0;
            // Setting the index already raises SelectionChanged when the index actually changes.
            // This direct call makes the command run even when the index was already 0, so it can
            // run twice. The handler ignores its arguments, so passing nulls is allowed.
            Cb_change_SelectionChanged(null,null);
        }

        public void Tb_searchKey_CleanUp()
        {
            // When the box was not already empty, clearing it raises TextChanged and so the
            // clear-up delegate, before the search command runs with the empty string.
            tb_searchKey.Text = "";
            SearchCommand?.Execute(tb_searchKey.Text);
        }

        /// <summary>
        /// 搜索框里内容为空时触发该事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tb_searchKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every text change but only acts once the box is empty, whether the user
            // deleted the text or Tb_searchKey_CleanUp cleared it. The sender passed on is the
            // TextBox.
            if (string.IsNullOrEmpty(tb_searchKey.Text))
            {
                if (clearUpSearchedDataEventHandler != null)
                {
                    ClearUpSearchedDataEventArgs clearUpSearchedDataEventArgs = new ClearUpSearchedDataEventArgs();
                    clearUpSearchedDataEventArgs.text = tb_searchKey.Text;
                    clearUpSearchedDataEventHandler(sender, clearUpSearchedDataEventArgs);
                }
            }
        }

        /// <summary>
        /// 根据传入的关键字获取对应的语言
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetLanguageString(string key)
        {
            // Until UserControl_Loaded finds a BaseView, the key itself is returned. So the filter
            // labels would show raw keys if they were built earlier.
            var str = key;
            if (_baseView != null)
            {
                str = _baseView.GetRDString(key);
            }
            return str;
        }
    }
}
