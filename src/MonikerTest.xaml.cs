using AspenTech.AspenHysys.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace Odf2Xaml
{
    /// <summary>
    /// Interaction logic for MonikerTest.xaml
    /// </summary>
    public partial class MonikerTest : Window
    {
        private HysysInterface _hysys;

        /// <summary>
        /// hysys must not be null, since every button handler calls through it.
        /// </summary>
        public MonikerTest(HysysInterface hysys)
        {
            InitializeComponent();
            _hysys = hysys;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            string strMoniker = Moniker.Text;
            // The combo box items must follow the enum values from 1 upward, so item 0 maps to
            // value 1.
            ViewableReqType type = (ViewableReqType)(Datatype.SelectedIndex + 1);

            // Get the result
            string result = _hysys.GetData(type, strMoniker, null, null, null, null, null, null);
            
            // set the result
            Result.Text = result;
        }

        private void Message_Click(object sender, RoutedEventArgs e)
        {
            // get the moniker string
            string strMoniker = Moniker.Text;

            // send the message
            _hysys.SendMessage(strMoniker);
        }

        private void Set_Click(object sender, RoutedEventArgs e)
        {
            // get the moniker string
            string strMoniker = Moniker.Text;
            // Uses the same index-to-type mapping as OKButton_Click.
            ViewableReqType type = (ViewableReqType)(Datatype.SelectedIndex + 1);

            // get the value
            string strValue = Value.Text;

            // set the data
            _hysys.SetData(type, strMoniker, strValue, null, null, null, null);
        }
 
    }
}
