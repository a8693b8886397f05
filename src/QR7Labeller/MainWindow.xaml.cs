using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;

namespace QR7Labeller
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // BufferSend format
        public const int HEADER = 0xAF;
        /// <summary>
        /// Frames built from these bytes have the layout HEADER, length, command, up to two
        /// argument bytes, payload, two checksum bytes from CRCCalc and EOF; the length byte counts
        /// the command, argument and payload bytes, so a bare CMD_START frame has length 1 and is 6
        /// bytes long. Several values repeat (CMD_WRITE and BUTTON_16 are both 0x10, TEST_BUTTON
        /// and BUTTON_8 are both 0x08), so a byte's meaning depends on its position and on the
        /// command byte in front of it.
        /// </summary>
        public const int EOF = 0XFA;
        public const int CMD_ACTION = 0x00;
        /// <summary>
        /// CMD_START and CMD_STOP bracket a full parameter upload in SendParameters; the CMD_WRITE
        /// frames sent between them each carry one value.
        /// </summary>
        public const int CMD_START = 0X05;
        public const int CMD_WRITE = 0x10;
        public const int CMD_STOP = 0X15;
        /// <summary>
        /// CONFIG goes in the first argument byte of common settings; it has the same value as
        /// COMMON_LINE, which is why SendParameters' test mode turns every frame whose first
        /// argument is zero into a CONFIG_TEST frame.
        /// </summary>
        public const int CONFIG = 0X00;
        /// <summary>
        /// BUTTON_1 to BUTTON_16 fill the first argument byte of a per-button frame; PickTBARGS
        /// pairs each with a field id from the button field group further down.
        /// </summary>
        public const int BUTTON_1 = 0X01;
        public const int BUTTON_2 = 0X02;
        public const int BUTTON_3 = 0X03;
        public const int BUTTON_4 = 0X04;
        public const int BUTTON_5 = 0X05;
        public const int BUTTON_6 = 0X06;
        public const int BUTTON_7 = 0X07;
        public const int BUTTON_8 = 0X08;
        public const int BUTTON_9 = 0X09;
        public const int BUTTON_10 = 0X0A;
        public const int BUTTON_11 = 0X0B;
        public const int BUTTON_12 = 0X0C;
        public const int BUTTON_13 = 0X0D;
        public const int BUTTON_14 = 0X0E;
        public const int BUTTON_15 = 0X0F;
        public const int BUTTON_16 = 0X10;
        /// <summary>
        /// In test mode SendParameters writes BUTTON_TEST or CONFIG_TEST over the first argument
        /// byte instead of the button number or CONFIG.
        /// </summary>
        public const int BUTTON_TEST = 0X11;
        public const int CONFIG_TEST = 0X12;
        /// <summary>
        /// IMG is the first argument of every logo frame; the second is one of the FAIR_* or
        /// NIGHTCLUB_* start, data or end codes.
        /// </summary>
        public const int IMG = 0X20;
        /// <summary>
        /// DATE_TIME, TEST_BUTTON and DEFAULT_PRINTER are each written directly after the command
        /// byte (CONFIG or CMD_ACTION) in a single-frame operation.
        /// </summary>
        public const int DATE_TIME = 0X06;
        public const int TEST_BUTTON = 0X08;
        public const int DEFAULT_PRINTER = 0x09;

        //Config element to send
        public const int COMMON_LINE = 0;
        /// <summary>
        /// Field ids written as the second argument byte of common settings: PickTBARGS maps the
        /// Linea text boxes to some of them, and SendParameters writes TICKET_SIZE, TICKET_NUMBER,
        /// SECURITY_CODE, IVA and DATA_TIME_CB directly for radio buttons and check boxes.
        /// </summary>
        public const int TICKET_SIZE = 1;
        public const int TICKET_NUMBER = 2;
        public const int SECURITY_CODE = 3;
        public const int ALT_TEXT = 4;
        public const int Z_TITLE_REPORT = 5;
        public const int Z_SUBTITLE_REPORT = 6;
        public const int IVA = 7;
        public const int KIND_IVA = 8;
        public const int CURRENCY = 9;
        public const int DATA_TIME_CB = 10;

        //Buttons config element to send
        public const int BUTTON_STATE = 0;
        /// <summary>
        /// Field ids for per-button frames: BUTTON_STATE carries a button check box's on/off value,
        /// BUTTON_PRICE the four-byte price from Line1, and BUTTON_LINE1 to BUTTON_LINE9 the text
        /// of Line2 to Line10 of a button tab.
        /// </summary>
        public const int BUTTON_PRICE = 1;
        public const int BUTTON_LINE1 = 17;
        public const int BUTTON_LINE2 = 18;
        public const int BUTTON_LINE3 = 19;
        public const int BUTTON_LINE4 = 20;
        public const int BUTTON_LINE5 = 21;
        public const int BUTTON_LINE6 = 22;
        public const int BUTTON_LINE7 = 23;
        public const int BUTTON_LINE8 = 24;
        public const int BUTTON_LINE9 = 25;

        //Img config element to send
        public const int FAIR_START = 0X11;
        /// <summary>
        /// Sub-codes for the logo upload, which sends one START frame, a run of DATA frames and one
        /// END frame; width_IMG and height_IMG decide whether the FAIR or the NIGHTCLUB set is
        /// used.
        /// </summary>
        public const int FAIR_DATA = 0X12;
        public const int FAIR_END = 0X13;

        public const int NIGHTCLUB_START = 0X21;
        public const int NIGHTCLUB_DATA = 0X22;
        public const int NIGHTCLUB_END = 0X23;
        
        //Buffer lenght
        public const int BUFFER_SIZE = 80;
        /// <summary>
        /// BUFFER_SIZE bounds every non-logo frame: with 8 bytes of framing, a text payload can be
        /// at most 72 bytes before the checksum or EOF index falls outside the buffer and the send
        /// ends in its catch block. The largest logo frame built in Send_Logo_Click is 63 bytes,
        /// well inside IMAGE_BUFFER_SIZE.
        /// </summary>
        public const int IMAGE_BUFFER_SIZE = 20000;
        /// <summary>
        /// flagACK gates every send: it is cleared after each write and set again only when
        /// PutTaskDelay sees a reply, so once a frame goes unanswered all later frames of that
        /// operation are skipped and flagERROR is set instead. Each operation sets it back to true
        /// when it finishes normally.
        /// </summary>
        public bool flagACK = true;
        /// <summary>
        /// True only while PutTaskDelay is waiting; SerialPortDataReceived leaves incoming bytes in
        /// the port buffer while it is false.
        /// </summary>
        public bool flagMSG = false;
        /// <summary>
        /// Collects any timeout or skipped frame during one operation and picks the error or
        /// success message at its end.
        /// </summary>
        public bool flagERROR = false;
        /// <summary>
        /// Replaced by PutTaskDelay for every wait; SerialPortDataReceived cancels the current
        /// instance to end the wait early.
        /// </summary>
        private CancellationTokenSource tokenSource = null;
        /// <summary>
        /// Serialises SerialPortDataReceived between the serial port's event thread and the direct
        /// call that PutTaskDelay makes on the UI thread.
        /// </summary>
        private readonly object rxLock = new object();

        /// <summary>
        /// Milliseconds PutTaskDelay waits for a reply by default; Default_Printer_Click passes
        /// 30000 instead.
        /// </summary>
        public const int TIMEOUT = 5000;

        /// <summary>
        /// Opened with 8 data bits, no parity and one stop bit in Menu_Port_Click.
        /// </summary>
        public const int BAUD_RATE = 115200;

        public SerializedData serializedData = null;
        /// <summary>
        /// The port built by the latest checked menu click; every write and read goes through it.
        /// </summary>
        private SerialPort UART;
        /// <summary>
        /// The last port that opened successfully, kept so it can be closed when another port is
        /// chosen or on disconnect.
        /// </summary>
        private SerialPort OLDUART;
        /// <summary>
        /// The logo that SaveData writes into files; Load_Img_Click sets it from the chosen file
        /// and GetBitmap sets it as a side effect.
        /// </summary>
        public BitmapImage bitmapData = null;
        /// <summary>
        /// Packed logo bits that Send_Logo_Click streams out; it stays null until an image is
        /// loaded, and a logo send with no image ends in that method's catch block.
        /// </summary>
        private byte[] imgArrayFormated = null;

        /// <summary>
        /// Nightclub logo of 440 × 157 bits, sent as 157 rows of 55 bytes.
        /// </summary>
        public const int HEIGHT_NIGHTCLUB_IMG = 157;
        public const int WIDTH_NIGHTCLUB_IMG = 440;

        /// <summary>
        /// Fair logo of 560 × 280 bits, sent as 560 columns of 35 bytes.
        /// </summary>
        public const int HEIGHT_FAIR_IMG = 280;
        public const int WIDTH_FAIR_IMG = 560;

        /// <summary>
        /// Current logo size; SelectedAPP sets the fair size, and image checking, bit layout and
        /// frame sizes all branch on these two values.
        /// </summary>
        public int height_IMG;
        public int width_IMG;
        /// <summary>
        /// Path the next Save writes to without asking; null makes Save_Click show the dialog.
        /// Load_Click sets it back to null.
        /// </summary>
        public static string lastFilename = null;
        /// <summary>
        /// XOR key applied to every character of saved and loaded files; a file read with a
        /// different key does not come back as the XML that was written.
        /// </summary>
        public int keyTest;
        /// <summary>
        /// Kept as fields so their FileName persists between calls; Save_Click and Save_As_Click
        /// read it to build the window title.
        /// </summary>
        private readonly SaveFileDialog save_file_dialog = new SaveFileDialog
        {
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            Filter = "xml Files (*.xml)|*.xml"
        };
        private readonly OpenFileDialog open_file_dialog = new OpenFileDialog
        {
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            Filter = "xml Files (*.xml)|*.xml"
        };
        public string lastTitle = string.Empty;

        /// <summary>
        /// textbox_list holds the text boxes that GetData saves and SendParameters sends; it grows
        /// and shrinks as button check boxes toggle.
        /// </summary>
        List<TextBox> textbox_list = new List<TextBox>();
        /// <summary>
        /// Holds the text box set as CreateList first built it; New_Click copies it back into
        /// textbox_list.
        /// </summary>
        List<TextBox> bkp_textbox_list = new List<TextBox>();
        /// <summary>
        /// Radio buttons and check boxes found on CommonTab, filled once by CreateList.
        /// </summary>
        List<RadioButton> radiobutton_list = new List<RadioButton>();
        List<CheckBox> checkbox_list = new List<CheckBox>();
        /// <summary>
        /// controls_list is the snapshot that GetData rebuilds before every save.
        /// </summary>
        List<Controls> controls_list = new List<Controls>();
        /// <summary>
        /// First snapshot taken at startup; New_Click passes it to GiveData in clean mode to blank
        /// every saved control.
        /// </summary>
        List<Controls> bkp_controls_list = new List<Controls>();
        /// <summary>
        /// Entries read from the last loaded file.
        /// </summary>
        List<Controls> controls_loaded = new List<Controls>();

        public MainWindow()
        {
            
            InitializeComponent();
            InitializePortsMenu();
            SelectedAPP();
            // Deferred to Loaded priority so the controls exist before they are gathered; GetData
            // then captures the startup state that New_Click relies on through bkp_controls_list
            // and bkp_textbox_list.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => {
                CreateList();
                SetLanguageDictionary();
                GetData();
                // ToList makes a separate list, so later GetData calls, which clear controls_list,
                // do not empty the backup.
                bkp_controls_list = controls_list.ToList();
                // Copies the text box references, not their text; New_Click clears the text
                // separately through GiveData.
                textbox_list.ForEach(item => bkp_textbox_list.Add(item));
            }));
        }

        /// <summary>
        /// Puts the window in fair mode: adds the VAT validation rule, selects the logo tab, sets
        /// the VAT default and the 560 × 280 logo size, and sets the file key. It runs before
        /// CreateList, so the lists are still empty here.
        /// </summary>
        private void SelectedAPP()
        {
            // The VAT text box must already have a binding on its Text property for the rule to be
            // added to.
            var vatBinding = BindingOperations.GetBinding(Linea5_TB_Common, TextBox.TextProperty);
            VATValidationRule vatvalidation = new VATValidationRule();

            DataContext = new AppTypeClass()
            {
                AppType = "FAIR"
            };

            MainTab.SelectedItem = LogoTab;
            vatBinding.ValidationRules.Add(vatvalidation);
            // Default VAT text; SendParameters turns "00,0" into the value 0.
            Linea5_TB_Common.Text = "00,0";
            height_IMG = HEIGHT_FAIR_IMG;
            width_IMG = WIDTH_FAIR_IMG;
            keyTest = 951;
        }

        /// <summary>
        /// Walks the logical tree through LogicalTreeHelper rather than the visual tree, so it
        /// reaches the content of tabs that are not selected. For each node it first appends the
        /// direct children of type T, then recurses into every child that is a DependencyObject, so
        /// matches at every depth are collected; plain content such as strings is skipped, a null
        /// root adds nothing, and the caller's collection is appended to without being cleared.
        /// </summary>
        public static void FindVisualChildren<T>(ICollection<T> children, DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                var controls = LogicalTreeHelper.GetChildren(depObj);

                foreach (T child in LogicalTreeHelper.GetChildren(depObj).OfType<T>())
                {
                    children.Add(child);
                }

                foreach (var rawChild in controls)
                {
                    if (rawChild is DependencyObject)
                    {
                        DependencyObject child = rawChild as DependencyObject;
                        FindVisualChildren(children, child);
                    }
                }
            }
        }

        /// <summary>
        /// Fills checkbox_list and radiobutton_list from CommonTab and textbox_list from every tab
        /// except the logo tab, then removes six Common text boxes.
        /// </summary>
        private void CreateList()
        {
            FindVisualChildren(checkbox_list, CommonTab);
            FindVisualChildren(radiobutton_list, CommonTab);
            List<TabItem> tabitem_list = new List<TabItem>();
            FindVisualChildren(tabitem_list, MainTab);
            tabitem_list.Remove(LogoTab);
            foreach (TabItem tab_item in tabitem_list)
            {
                // Each tab is looked up again by the part of its name before the first underscore;
                // when tab prefixes are distinct this finds the tab itself.
                FindVisualChildren(textbox_list, tabitem_list.Where(x => x.Name.Split('_')[0] == tab_item.Name.Split('_')[0]).FirstOrDefault());
            }
            // These Common text boxes are left out, so GetData does not save them and
            // SendParameters does not send them unless something adds them back.
            textbox_list.Remove(Linea2_TB_Common);
            textbox_list.Remove(Linea6_TB_Common);
            textbox_list.Remove(Linea7_TB_Common);
            textbox_list.Remove(Linea8_TB_Common);
            textbox_list.Remove(Linea9_TB_Common);
            textbox_list.Remove(Linea10_TB_Common);
        }

        /// <summary>
        /// Resets the form to an empty document: restores the text box set, blanks every control in
        /// the startup snapshot, clears the logo and the remembered file, and reapplies the
        /// defaults for VAT and ticket size.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            // Title must contain at least one " - " separator; the rebuilt title keeps the first
            // two parts and drops a file name added as a third part.
            var titleParts = Title.Split(new string[] { " - " }, StringSplitOptions.None).ToList();
            Title = titleParts[0] + " - " + titleParts[1] ;

            textbox_list.Clear();
            bkp_textbox_list.ForEach(item => textbox_list.Add(item));
            // Clean mode empties text boxes, unchecks radio buttons and non-button check boxes,
            // and checks every check box whose name contains "Button".
            GiveData(bkp_controls_list, true);
            MainTab.SelectedIndex = 1;
            Logo.Source = null;
            bitmapData = null;
            imgArrayFormated = null;
            lastFilename = null;
            Linea5_TB_Common.Text = "00,0";
            Ticket_Size1_RB.IsChecked = true;
            // With every button check box now checked, this re-adds the enabled text boxes of
            // every button tab.
            RegenTextboxList();
        }

        /// <summary>
        /// Saves the form: the first save asks for a path and remembers it, later saves overwrite
        /// that file without asking.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // controls_list only changes in GetData, so it must be refreshed before writing.
            GetData();

            if (lastFilename == null)
            {
                if (save_file_dialog.ShowDialog() == true)
                {
                    SaveData(controls_list, save_file_dialog.FileName);
                    lastFilename = save_file_dialog.FileName;
                }
            }
            else
            {
                SaveData(controls_list, lastFilename);
            }

            var titleParts = Title.Split(new string[] { " - " }, StringSplitOptions.None).ToList();
            Title = titleParts[0] + " - " + titleParts[1] + " - " + Path.GetFileName(save_file_dialog.FileName);
        }

        /// <summary>
        /// Always asks for a path; when the dialog is confirmed the chosen file becomes the target
        /// of later plain saves.
        /// </summary>
        private void Save_As_Click(object sender, RoutedEventArgs e)
        {
            GetData();

            if (save_file_dialog.ShowDialog() == true)
            {
                SaveData(controls_list, save_file_dialog.FileName);
                lastFilename = save_file_dialog.FileName;
            }

            var titleParts = Title.Split(new string[] { " - " }, StringSplitOptions.None).ToList();
            Title = titleParts[0] + " - " + titleParts[1] + " - " + Path.GetFileName(save_file_dialog.FileName);
        }

        /// <summary>
        /// Loads a saved file: text, radio and check box states from the file are applied by name,
        /// the logo is restored and converted to transmit bytes, and textbox_list is rebuilt for
        /// the buttons the file marks as checked.
        /// </summary>
        private void Load_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (open_file_dialog.ShowDialog() == true)
                {
                    SerializedData loadedData = LoadData(open_file_dialog.FileName);
                    controls_loaded = loadedData.SerializedControls;

                    // Drops every text box whose name lacks "Linea", which removes the per-button
                    // ones; the loop below adds them back only for buttons whose check box the
                    // file marks as checked.
                    textbox_list.Where(x => !x.Name.Contains("Linea")).ToList().ForEach(x => textbox_list.Remove(x));

                    if(loadedData.Image != null)
                    {
                        Logo.Source = loadedData.Image;
                        // GetBitmap also sets bitmapData, so a later save writes the loaded image
                        // again; the GDI+ bitmap is only needed for the conversion and is disposed
                        // straight after.
                        Bitmap tmpData = GetBitmap(loadedData.Image);
                        imgArrayFormated = ToBytes(new System.Collections.BitArray(BitmapToBitsArray(tmpData))).ToArray();
                        tmpData.Dispose();
                    }

                    // Runs before the loop below so the check boxes already hold the loaded states
                    // when Buttons_check_tb reads them.
                    GiveData(controls_loaded);

                    foreach(var item in controls_loaded)
                    {
                        if(item.ControlData == "True" && item.ControlType == "CheckBox")
                        {
                            // The digits of the control name select the button, so "Button12_CB"
                            // gives "12".
                            Buttons_check_tb(new string(item.ControlName.Where(char.IsDigit).ToArray()));
                        }
                    }

                    // Cleared so the next Save asks for a path instead of overwriting the file
                    // just opened.
                    lastFilename = null;
                    var titleParts = Title.Split(new string[] { " - " }, StringSplitOptions.None).ToList();
                    Title = titleParts[0] + " - " + titleParts[1] + " - " + Path.GetFileName(open_file_dialog.FileName);
                }
            }
            catch
            {
                // Any failure in the dialog, file read, XML, image conversion or control lookup
                // lands here with the logo cleared; controls already updated before the failure
                // keep their new values.
                Logo.Source = null;
                MessageBox.Show(this,this.FindResource("MessageBoxLoadError").ToString(), "Files");
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies a WPF BitmapSource into a new 1-bit-per-pixel GDI+ bitmap: the bitmap's bits are
        /// locked for writing and CopyPixels writes Height × Stride bytes straight into them, so
        /// the source's pixel rows must fit that buffer. It also refreshes bitmapData from the
        /// result; the caller owns the returned bitmap and must dispose it.
        /// </summary>
        public Bitmap GetBitmap(BitmapSource source)
        {
            Bitmap bmp = new Bitmap
            (
                source.PixelWidth,
                source.PixelHeight,
                System.Drawing.Imaging.PixelFormat.Format1bppIndexed
            );
            // GDI+ rounds each row up to a multiple of four bytes, so a 560-pixel row at one bit
            // needs 70 bytes and gets a stride of 72.
            BitmapData data = bmp.LockBits
            (
                new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
                ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format1bppIndexed
            );
            // Int32Rect.Empty copies the whole source image.
            source.CopyPixels
            (
                Int32Rect.Empty,
                data.Scan0,
                data.Height * data.Stride,
                data.Stride
            );
            bmp.UnlockBits(data);
            // The bits are unlocked before this, since saving the bitmap needs them released.
            bitmapData = BitmapToImageSource(bmp);
            return bmp;
        }

        /// <summary>
        /// Encodes the bitmap as BMP into memory and decodes it again as a BitmapImage.
        /// </summary>
        private BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream, so the image stays usable after the
                // using block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }

        /// <summary>
        /// Copies the text of the selected tab's text boxes into the matching text boxes of every
        /// other enabled tab; boxes match when their names agree up to the first underscore, so
        /// "Line3_TB_BT2" is copied onto "Line3_TB_BT7".
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            List<TextBox> copy_textbox_list = new List<TextBox>();
            List<TextBox> current_textbox_list = new List<TextBox>();
            List<TabItem> tabitem_list = new List<TabItem>();

            FindVisualChildren(tabitem_list, MainTab);
            TabItem selecteditem = MainTab.SelectedItem as TabItem;

            // The source tab is removed so it is not also a destination.
            tabitem_list.Remove(selecteditem);
            FindVisualChildren(current_textbox_list, selecteditem);
            // Disabled tabs receive nothing.
            tabitem_list.Where(x => !x.IsEnabled).ToList().ForEach(x => tabitem_list.Remove(x));

            foreach (TabItem tab_item in tabitem_list)
            {
                FindVisualChildren(copy_textbox_list, tabitem_list.Where(x => x.Name.Split('_')[0] == tab_item.Name.Split('_')[0]).FirstOrDefault());
            }

            CopyData(copy_textbox_list, current_textbox_list);
        }

        /// <summary>
        /// For each destination box, takes the first source box with the same name prefix and
        /// copies its text; destination boxes with no match keep their text.
        /// </summary>
        private void CopyData(List<TextBox> textboxes, List<TextBox> textboxselected)
        {
            foreach (TextBox textbox_item in textboxes)
            {
                TextBox item = textboxselected.Where(x => x.Name.Split('_')[0] == textbox_item.Name.Split('_')[0]).FirstOrDefault();
                if (item != null)
                {
                    if (textbox_item != null)
                    {
                        textbox_item.Text = item.Text;
                    }
                    else
                    {
                        textbox_item.Text = null;
                    }
                }
            }
        }

        private void English_Click(object sender, RoutedEventArgs e)
        {
            SetLanguageDictionary("en-GB");
        }

        private void Spanish_Click(object sender, RoutedEventArgs e)
        {
            SetLanguageDictionary("es-ES");
        }

        /// <summary>
        /// Loads the chosen language file and appends it to the window's merged dictionaries; WPF
        /// searches merged dictionaries from the last added, so the newest language wins. Each call
        /// adds another dictionary rather than replacing the previous one, and an unknown tag loads
        /// English without changing the menu check marks.
        /// </summary>
        private void SetLanguageDictionary(string lenguageSelect = "en-GB")
        {
            ResourceDictionary dict = new ResourceDictionary();
            switch (lenguageSelect)
            {
                case "en-GB":
                    dict.Source = new Uri("..\\Lenguage\\en_GB.xaml", UriKind.Relative);
                    English.IsChecked = true;
                    Spanish.IsChecked = false;
                    break;
                case "es-ES":
                    dict.Source = new Uri("..\\Lenguage\\es_ES.xaml", UriKind.Relative);
                    English.IsChecked = false;
                    Spanish.IsChecked = true;
                    break;
                default:
                    dict.Source = new Uri("..\\Lenguage\\en_GB.xaml", UriKind.Relative);
                    break;
            }
            this.Resources.MergedDictionaries.Add(dict);
        }

        private void InitializePortsMenu()
        {
            // Entries whose header contains "COM" are removed first so a refresh does not list a
            // port twice; other menu items stay.
            Menu_Port.Items.Cast<MenuItem>().Where(menu => menu.Header.ToString().Contains("COM")).ToList().ForEach(x => Menu_Port.Items.Remove(x));
            
            // One entry per port name reported by SerialPort.GetPortNames, all sharing
            // Menu_Port_Click.
            foreach (string portName in SerialPort.GetPortNames())
            {
                MenuItem menu = new MenuItem { Header = portName };
                menu.Click += new RoutedEventHandler(Menu_Port_Click);
                if (menu.Name != portName)
                {
                    Menu_Port.Items.Add(menu);

                }
            }
        }
        
        /// <summary>
        /// Opens the port of the clicked menu entry, closing a previously opened different port
        /// first, and enables the send buttons once it is open.
        /// </summary>
        private void Menu_Port_Click(object sender, RoutedEventArgs e)
        {
            MenuItem selectedMenu = (MenuItem)sender;

            // Every other entry is enabled again and unchecked, so at most one port stays
            // selected.
            Menu_Port.Items.Cast<MenuItem>().Where(menu => menu != selectedMenu).ToList().ForEach(item => item.IsEnabled = true);
            Menu_Port.Items.Cast<MenuItem>().Where(menu => menu != selectedMenu).ToList().ForEach(item => item.IsChecked = false);

            string comPort = string.Empty;
            // A new SerialPort is built only when the clicked entry is checked; otherwise comPort
            // stays empty and nothing below runs.
            if (selectedMenu.IsChecked == true)
            {
                comPort = selectedMenu.Header.ToString();
                UART = new SerialPort(comPort, BAUD_RATE, Parity.None, 8, StopBits.One);
            }

            try
            {
                if (!string.IsNullOrEmpty(comPort))
                {
                    // The previous port is closed only when a different port was chosen and it is
                    // still open; the send buttons stay disabled until the new one opens.
                    if (OLDUART != null && OLDUART.PortName != UART.PortName && OLDUART.IsOpen)
                    {
                        OLDUART.Close();
                        Status_Send_Buttons(false);
                        LedUART.IsChecked = false;
                        Disconnect_COM.IsEnabled = false;
                    }

                    if (!UART.IsOpen)
                    {
                        UART.Open();
                        // The receive handler is attached after Open; the entry is then disabled
                        // so the same port cannot be opened again from the menu, and OLDUART
                        // remembers it for closing.
                        UART.DataReceived += new SerialDataReceivedEventHandler(SerialPortDataReceived);
                        OLDUART = UART;
                        selectedMenu.IsEnabled = false;
                        Status_Send_Buttons(true);
                        LedUART.IsChecked = true;
                        Disconnect_COM.IsEnabled = true;
                    }
                }
            }
            catch
            {
                // The localized message gets the port name filled in, and the entry is unchecked
                // again.
                MessageBox.Show(this, String.Format(this.FindResource("COMPortError").ToString(), comPort), "Error");
                selectedMenu.IsChecked = false;
            }
        }

        /// <summary>
        /// Disconnect_COM is only enabled after a port opened in Menu_Port_Click, so OLDUART is set
        /// when this runs. It closes the port, clears the menu selection and disables every send
        /// button.
        /// </summary>
        private void Disconnect_COM_Click(object sender, RoutedEventArgs e)
        {
            OLDUART.Close();
            Menu_Port.Items.Cast<MenuItem>().ToList().ForEach(item => item.IsEnabled = true);
            Menu_Port.Items.Cast<MenuItem>().ToList().ForEach(item => item.IsChecked = false);
            Send_Parameters.IsEnabled = false;
            Send_Logo.IsEnabled = false;
            Send_Date_Time.IsEnabled = false;
            Test_Ticket.IsEnabled = false;
            Default_Printer.IsEnabled = false;
            LedUART.IsChecked = false;
            LedUART.Content = null;
            Disconnect_COM.IsEnabled = false;
        }

        private void Update_COM_Click(object sender, RoutedEventArgs e)
        {
            InitializePortsMenu();
        }

        /// <summary>
        /// Waits for one reply to the frame just written, for at most timeout milliseconds. Setting
        /// flagMSG lets SerialPortDataReceived consume bytes; a reply cancels tokenSource, and the
        /// catch then sets flagACK, while a timeout leaves flagACK false and sets flagERROR.
        /// </summary>
        private async Task PutTaskDelay(int timeout = TIMEOUT)
        {
            tokenSource = new CancellationTokenSource();
            try
            {
                flagMSG = true;
                SerialPortDataReceived(UART, null); // an ACK that came before the wait began
                // A cancel during the delay makes the await throw TaskCanceledException; if the
                // direct call above already cancelled, Task.Delay returns an already cancelled
                // task and the catch runs at once. A reply after 200 ms ends the wait at 200 ms;
                // no reply within 5000 ms leads to the two lines below.
                await Task.Delay(timeout, tokenSource.Token);
                // Reached only when the full timeout passed without a reply.
                flagMSG = false;
                flagERROR = true;
            }
            catch
            {
                // Reached when a reply cancelled the wait.
                flagACK = true;
                flagMSG = false;
            }
        }

        /// <summary>
        /// Runs on the serial port's event thread, or directly from PutTaskDelay with a null event
        /// argument, which the method never reads. It acts only while a wait is open and at least 7
        /// bytes are buffered, then reads every buffered byte in one go.
        /// </summary>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (rxLock)
            {
                try
                {
                    if (flagMSG && UART.BytesToRead >= 7)
                    {
                        int readCount = UART.BytesToRead;
                        byte[] rx_buffer = new byte[readCount];
                        UART.Read(rx_buffer, 0, readCount);
                        // For a 7-byte reply, bytes 1 to 4 are summed and must equal byte 5 (high)
                        // and byte 6 (low), and byte 3 must be 1; for example bytes 3, 0x10, 1, 0
                        // sum to 20, so bytes 5 and 6 must be 0x00 and 0x14. Bytes that fail the
                        // check have already been read and are dropped, and the wait runs on until
                        // timeout.
                        if (rx_buffer[0] == HEADER)
                        {
                            int[] CRC_buffer = new int[2];
                            Array.Copy(CRCCalc(rx_buffer, 1, readCount - 3).ToArray(), 0, CRC_buffer, 0, 2);
                            if (rx_buffer[5] == CRC_buffer[0] && rx_buffer[6] == CRC_buffer[1] && rx_buffer[3] == 1)
                            {
                                // Cancel ends the Task.Delay in PutTaskDelay.
                                tokenSource.Cancel();
                                flagACK = true;
                                flagMSG = false;
                            }
                        }
                    }
               
                }
                catch
                {
                    // This may run on the serial thread, so the message box is posted to the UI
                    // thread.
                    Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(this,"ERROR","Error")));
                }
            }
        }

        private void Send_Parameters_Click(object sender, RoutedEventArgs e)
        {
            SendParameters(false);
        }
        
        /// <summary>
        /// Sends imgArrayFormated as one START frame, one DATA frame per column (fair) or per row
        /// (nightclub) and one END frame, waiting for a reply after each. The send buttons and tabs
        /// stay disabled throughout.
        /// </summary>
        private async void Send_Logo_Click(object sender, RoutedEventArgs e)
        {
           

            Status_Send_Buttons(false);
            try
            {
                flagERROR = false;
                byte[] tx_buffer = new byte[IMAGE_BUFFER_SIZE];
                double pbValue = 0;
                if (width_IMG == WIDTH_FAIR_IMG && height_IMG == HEIGHT_FAIR_IMG)
                {
                    // Progress step per frame: a fair image is 19600 bytes in 35-byte chunks, so
                    // 560 data frames plus start and end give 100 / 562 ≈ 0.178; a nightclub image
                    // is 8635 bytes in 55-byte chunks, so 157 + 2 frames give 100 / 159.
                    pbValue = (100.0 / (2 + (imgArrayFormated.Length / (height_IMG / 8))));
                }
                else if (width_IMG == WIDTH_NIGHTCLUB_IMG && height_IMG == HEIGHT_NIGHTCLUB_IMG)
                {
                    pbValue = (100.0 / (2 + (imgArrayFormated.Length / (width_IMG / 8))));
                }

                // Bytes 0 to 3 are set once here; every Array.Clear below starts at index 4, so
                // they stay in place for all frames.
                tx_buffer[0] = HEADER; //Header of the packet
                tx_buffer[1] = 3; // Size of data, command and crc
                tx_buffer[2] = CMD_WRITE;
                tx_buffer[3] = IMG;

                if (flagACK)
                {
                    Array.Clear(tx_buffer, 4, tx_buffer.Length - 4);

                    if (width_IMG == WIDTH_FAIR_IMG && height_IMG == HEIGHT_FAIR_IMG)
                    {
                        tx_buffer[4] = FAIR_START;
                    }
                    else if (width_IMG == WIDTH_NIGHTCLUB_IMG && height_IMG == HEIGHT_NIGHTCLUB_IMG)
                    {
                        tx_buffer[4] = NIGHTCLUB_START;
                    }

                    // Start frame: the checksum covers bytes 1 to 4 (length 3, CMD_WRITE, IMG,
                    // sub-code) and sits in bytes 5 and 6, with EOF in byte 7, 8 bytes in all.
                    Array.Copy(CRCCalc(tx_buffer, 1, 4).ToArray(), 0, tx_buffer, 5, 2);
                    tx_buffer[7] = EOF;
                    UART.Write(tx_buffer, 0, 8);
                    UART_PB.Value += pbValue;
                    flagACK = false;
                   
                    await PutTaskDelay();
                }
                else
                {
                    flagERROR = true;
                }

                Array.Clear(tx_buffer, 4, tx_buffer.Length - 4);

                if (width_IMG == WIDTH_FAIR_IMG && height_IMG == HEIGHT_FAIR_IMG)
                {
                    // The length grows by one chunk: 3 + 35 = 38 for fair, 3 + 55 = 58 for
                    // nightclub.
                    tx_buffer[1] = Convert.ToByte(tx_buffer[1] + (height_IMG / 8));
                    tx_buffer[4] = FAIR_DATA;
                }
                else if (width_IMG == WIDTH_NIGHTCLUB_IMG && height_IMG == HEIGHT_NIGHTCLUB_IMG)
                {
                    tx_buffer[1] = Convert.ToByte(tx_buffer[1] + (width_IMG / 8));
                    tx_buffer[4] = NIGHTCLUB_DATA;
                }

                // EOF is placed once for all data frames, at index 42 for fair or 62 for
                // nightclub; the chunk and checksum written in each pass end just before it.
                tx_buffer[4 + tx_buffer[1]] = EOF;

                // The step is tx_buffer[1] − 3, the chunk size; since BitmapToBitsArray always
                // builds width_IMG × height_IMG bits, the array is 19600 or 8635 bytes and divides
                // evenly into chunks.
                for (int index = 0; index < imgArrayFormated.Length; index += tx_buffer[1] - 3)
                {
                    if (flagACK)
                    {
                        Array.Copy(imgArrayFormated, index, tx_buffer, 5, tx_buffer[1] - 3);
                        // The checksum covers bytes 1 through 1 + length (length, command, IMG,
                        // sub-code and chunk) and follows the chunk, in bytes 40 and 41 for fair,
                        // making a 43-byte frame.
                        Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 5 + tx_buffer[1] - 3, 2);
                        UART.Write(tx_buffer, 0, 5 + tx_buffer[1]);
                        UART_PB.Value += pbValue;
                        flagACK = false;

                        await PutTaskDelay();
                    }
                    else
                    {
                        // Once a reply is missed, the remaining passes only set flagERROR, so the
                        // loop runs to its end without writing.
                        flagERROR = true;
                    }
                }

                if (flagACK)
                {
                    Array.Clear(tx_buffer, 4, tx_buffer.Length - 4);
                    // Length goes back to 3, so the END frame has the same 8-byte layout as the
                    // START frame.
                    tx_buffer[1] = 3;

                    if (width_IMG == WIDTH_FAIR_IMG && height_IMG == HEIGHT_FAIR_IMG)
                    {
                        tx_buffer[4] = FAIR_END;
                    }
                    else if (width_IMG == WIDTH_NIGHTCLUB_IMG && height_IMG == HEIGHT_NIGHTCLUB_IMG)
                    {
                        tx_buffer[4] = NIGHTCLUB_END;
                    }
                    Array.Copy(CRCCalc(tx_buffer, 1, 4).ToArray(), 0, tx_buffer, 5, 2);
                    tx_buffer[7] = EOF;
                    UART.Write(tx_buffer, 0, 8);
                    UART_PB.Value += pbValue;
                    flagACK = false;

                    await PutTaskDelay();

                }
                else
                {
                    flagERROR = true;
                }

                if (flagERROR)
                {
                    MessageBox.Show(this,this.FindResource("MessageBoxError").ToString(), this.FindResource("MessageBoxFileTransfer").ToString());
                }
                else
                {
                    MessageBox.Show(this,this.FindResource("MessageBoxSuccess").ToString(), "File transfer status");
                }

                // flagACK is set back to true so a failed transfer does not block the next
                // operation.
                UART_PB.Value = 0;
                flagACK = true;
            }
            catch
            {
                // Covers a null image, a closed or unset port and write failures.
                MessageBox.Show(this,this.FindResource("MessageBoxLoad2IMGError").ToString(), "Error");
            }
            Status_Send_Buttons(true);
        }

        /// <summary>
        /// After the date and time dialog is confirmed, sends one frame holding year, month, day,
        /// hour, minute and second as single bytes and waits for its reply.
        /// </summary>
        private async void Send_Date_Time_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxDataTime messageBox = new MessageBoxDataTime();

            if (messageBox.ShowDialog() == true)
            {
                Status_Send_Buttons(false);
                try
                {
                    // Both fields are parsed with the current culture; a parse failure lands in
                    // the catch block.
                    DateTime selectedDate = Convert.ToDateTime(messageBox.TB_Date.Text);
                    DateTime selectedTime = Convert.ToDateTime(messageBox.TB_Time.Text);

                    flagERROR = false;
                    byte[] tx_buffer = new byte[BUFFER_SIZE];
                    double pbValue = 100;
                    if (flagACK)
                    {
                        Array.Clear(tx_buffer, 0, tx_buffer.Length);

                        tx_buffer[0] = HEADER;
                        tx_buffer[1] = 0x08;
                        tx_buffer[2] = CONFIG;
                        tx_buffer[3] = DATE_TIME;
                        // Keeps the last two characters of the four-digit year string as a number
                        // from 0 to 99.
                        tx_buffer[4] = (byte)(Int32.Parse(selectedDate.Year.ToString().Substring(2)));
                        tx_buffer[5] = (byte)selectedDate.Month;
                        tx_buffer[6] = (byte)selectedDate.Day;
                        tx_buffer[7] = (byte)selectedTime.Hour;
                        tx_buffer[8] = (byte)selectedTime.Minute;
                        tx_buffer[9] = (byte)selectedTime.Second;
                        // Length 8 counts the command, DATE_TIME and six value bytes; the checksum
                        // covers bytes 1 to 9 and fills bytes 10 and 11, EOF is byte 12, 13 bytes
                        // in all.
                        Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 10, 2);
                        tx_buffer[12] = EOF;
                        UART.Write(tx_buffer, 0, 13);
                        UART_PB.Value += pbValue;
                        flagACK = false;

                        await PutTaskDelay();
                    }
                    else
                    {
                        flagERROR = true;
                    }

                    if (flagERROR)
                    {
                        MessageBox.Show(this,this.FindResource("MessageBoxError").ToString(), "File transfer status");
                    }
                    else
                    {
                        MessageBox.Show(this,this.FindResource("MessageBoxSuccess").ToString(), "File transfer status");
                    }

                    UART_PB.Value = 0;
                    flagACK = true;
                }
                catch
                {
                    MessageBox.Show(this,this.FindResource("MessageBoxSendParameters").ToString(), "File transfer status");
                }
                Status_Send_Buttons(true);
            }

        }

        /// <summary>
        /// Sends one test-print frame for the button whose tab is selected; only tab indexes 2 to
        /// 17 are accepted, and any other tab shows an error without sending.
        /// </summary>
        private async void Test_Ticket_Click(object sender, RoutedEventArgs e)
        {
            int selected_index = MainTab.SelectedIndex;

            if (selected_index >= 2 && selected_index <= 17)
            {
                // Tab index 2 maps to button 1 and index 17 to button 16, so index 5 gives button
                // 4.
                int buttonNumber = selected_index - 1;

                Status_Send_Buttons(false);
                try
                {
                    flagERROR = false;
                    byte[] tx_buffer = new byte[BUFFER_SIZE];
                    double pbValue = 100;
                    if (flagACK)
                    {
                        Array.Clear(tx_buffer, 0, tx_buffer.Length);

                        tx_buffer[0] = HEADER;
                        tx_buffer[1] = 0x3;
                        tx_buffer[2] = CMD_ACTION;
                        tx_buffer[3] = TEST_BUTTON;
                        // Length 3 counts CMD_ACTION, TEST_BUTTON and the button number; the
                        // checksum over bytes 1 to 4 fills bytes 5 and 6, EOF is byte 7.
                        tx_buffer[4] = Convert.ToByte(buttonNumber);
                        Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 5, 2);
                        tx_buffer[7] = EOF;
                        UART.Write(tx_buffer, 0, 8);
                        UART_PB.Value += pbValue;
                        flagACK = false;
                        await PutTaskDelay();
                    }
                    else
                    {
                        flagERROR = true;
                    }

                    if (flagERROR)
                    {
                        MessageBox.Show(this,this.FindResource("MessageBoxError").ToString(), "File transfer status");
                    }
                    else
                    {
                        MessageBox.Show(this,this.FindResource("MessageBoxSuccess").ToString(), "File transfer status");
                    }

                    UART_PB.Value = 0;
                    flagACK = true;
                }
                catch
                {
                    MessageBox.Show(this,this.FindResource("MessageBoxSendParameters").ToString(), "File transfer status");
                }
                Status_Send_Buttons(true);
            }
            else
            {
                MessageBox.Show(this,this.FindResource("MessageBoxErrorTicket").ToString(), "Error");
            }
        }

        /// <summary>
        /// After a yes/no confirmation, sends a single CMD_ACTION frame with DEFAULT_PRINTER and no
        /// payload.
        /// </summary>
        private async void Default_Printer_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxYesNo messageBox = new MessageBoxYesNo();
            messageBox.TB_Text.Content = this.FindResource("MessageBoxDefaultPrinter");

            if (messageBox.ShowDialog() == true)
            {
                Status_Send_Buttons(false);
                try
                {
                    flagERROR = false;
                    byte[] tx_buffer = new byte[BUFFER_SIZE];
                    double pbValue = 100;
                    if (flagACK)
                    {
                        Array.Clear(tx_buffer, 0, tx_buffer.Length);

                        tx_buffer[0] = HEADER;
                        tx_buffer[1] = 0x02;
                        tx_buffer[2] = CMD_ACTION;
                        tx_buffer[3] = DEFAULT_PRINTER;
                      
                        // Length 2, so the checksum covers bytes 1 to 3 and fills bytes 4 and 5,
                        // EOF is byte 6, 7 bytes in all.
                        Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 4, 2);
                        tx_buffer[6] = EOF;
                        UART.Write(tx_buffer, 0, 7);
                        UART_PB.Value += pbValue;
                        flagACK = false;
                        // Waits 30000 ms here instead of the 5000 ms default.
                        await PutTaskDelay(30000);
                    }
                    else
                    {
                        flagERROR = true;
                    }

                    if (flagERROR)
                    {
                        MessageBox.Show(this,this.FindResource("MessageBoxError").ToString(), "File transfer status");
                    }
                    else
                    {
                        MessageBox.Show(this,this.FindResource("MessageBoxSuccess").ToString(), "File transfer status");
                    }

                    UART_PB.Value = 0;
                    flagACK = true;
                }
                catch
                {
                    MessageBox.Show(this,this.FindResource("MessageBoxSendParameters").ToString(), "File transfer status");
                }
                Status_Send_Buttons(true);
            }
        }

        /// <summary>
        /// Sends the whole form one value per frame, waiting for a reply after each: normally
        /// CMD_START, every text box in textbox_list, the checked radio button, every check box,
        /// then CMD_STOP. In test mode the lists are first narrowed to the Common text boxes and
        /// those of one button, CMD_START is left out, first argument bytes become CONFIG_TEST or
        /// BUTTON_TEST, and a TEST_BUTTON action replaces CMD_STOP.
        /// </summary>
        private async void SendParameters(bool testEnable, string valueTestButton = "0")
        {
            Status_Send_Buttons(false);
            try
            {
                flagERROR = false;
                byte[] tx_buffer = new byte[BUFFER_SIZE];
                double pbValue = 0;
               
                // Copies are taken so the narrowing done in test mode can be undone at the end.
                List<TextBox> bkp_texbox_list = new List<TextBox>(textbox_list);
                List<CheckBox> bkp_checkbox_list = new List<CheckBox>(checkbox_list);

                if (testEnable)
                {
                    // Keeps only text boxes whose names contain "BT" plus the given number or
                    // "Common", and drops the per-button check boxes.
                    textbox_list.Where(x => !x.Name.Contains("BT" + valueTestButton) && !x.Name.Contains("Common")).ToList().ForEach(x => textbox_list.Remove(x));
                    checkbox_list.Where(x => x.Name.Contains("Button")).ToList().ForEach(x => checkbox_list.Remove(x));

                    // Progress step counts text boxes, check boxes and two more frames; 20 text
                    // boxes and 6 check boxes give 100 / 28 ≈ 3.57 per frame.
                    pbValue = 100.0 / ((textbox_list.Count) + (checkbox_list.Count) + 1 + 1);
                }
                else
                {
                    pbValue = 100.0 / (2 + (textbox_list.Count) + (checkbox_list.Count));
                    if (flagACK)
                    {
                        Array.Clear(tx_buffer, 0, tx_buffer.Length);
                        tx_buffer[0] = HEADER;
                        tx_buffer[1] = 0x01;
                        tx_buffer[2] = CMD_START;
                        // Length 1, so the checksum covers bytes 1 and 2: 0x01 + 0x05 = 6 gives
                        // 0x00 0x06 in bytes 3 and 4, and EOF is byte 5.
                        Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 3, 2);
                        tx_buffer[5] = EOF;
                        UART.Write(tx_buffer, 0, 6);
                        UART_PB.Value += pbValue;
                        flagACK = false;
                        await PutTaskDelay();
                    }
                    else
                    {
                        flagERROR = true;
                    }
                }

                foreach (TextBox textbox_item in textbox_list)
                {
                    if (flagACK)
                    {
                        int payload_lenght;
                        Array.Clear(tx_buffer, 0, tx_buffer.Length);
                        // A price is sent as a four-byte big-endian number of hundredths; Line10
                        // names do not match this test because of the extra digit.
                        if (textbox_item.Name.Contains("Line1_TB"))
                        {
                            payload_lenght = 4;

                            // Commas are stripped before parsing; text that still is not an
                            // integer sends 0.
                            if(!int.TryParse(textbox_item.Text.Replace(",", ""), out int value))
                            {
                                value = 0;
                            }
                            if (textbox_item.Text.Contains(","))
                            {
                                // One digit after the last comma is scaled by 10 and no comma by
                                // 100, so "12,5" becomes 125 × 10 = 1250, "12" becomes 1200 and
                                // "12,50" stays 1250.
                                if((textbox_item.Text.Length - (textbox_item.Text.LastIndexOf(",") + 1) == 1))
                                {
                                    value *= 10;
                                }
                                
                            }
                            else
                            {
                                value *= 100;
                            }
                           

                            // 1250 is 0x000004E2, sent as 00 00 04 E2.
                            tx_buffer[5] = (byte)(value >> 24);
                            tx_buffer[6] = (byte)(value >> 16);
                            tx_buffer[7] = (byte)(value >> 8);
                            tx_buffer[8] = (byte)(value);
                        }
                        else if (textbox_item.Name.Contains("Linea2_TB_Common") && textbox_item.Text == "€")
                        {
                            // The currency box sends a fixed two-byte code for € or £ instead of
                            // its characters; any other currency text goes through the text branch
                            // below.
                            payload_lenght = 2;
                            tx_buffer[5] = 47;
                            tx_buffer[6] = 69;
                        }
                        else if (textbox_item.Name.Contains("Linea2_TB_Common") && textbox_item.Text == "£")
                        {
                            payload_lenght = 2;
                            tx_buffer[5] = 47;
                            tx_buffer[6] = 80;
                        }
                        else if (textbox_item.Name == "Linea5_TB_Common" && (Linea5_LBL_Common.Content.ToString().Contains("VAT") || Linea5_LBL_Common.Content.ToString().Contains("IVA")))
                        {
                            // The VAT box is sent as a two-byte big-endian number of tenths, and
                            // only while its label shows VAT or IVA.
                            payload_lenght = 2;

                            if(!int.TryParse(textbox_item.Text.Replace(",", ""), out int value))
                            {
                                value = 0;
                            }
                            
                            // Without a comma the value is scaled by 10, so "21" gives 210 (00
                            // D2), "21,5" gives 215 and the default "00,0" gives 0.
                            if (!textbox_item.Text.Contains(","))
                            {
                                value *= 10;
                            }
                            tx_buffer[5] = (byte)(value >> 8);
                            tx_buffer[6] = (byte)(value);
                        }
                        else
                        {
                            // Code page 850 encodes one byte per character, so Text.Length equals
                            // the byte count; € is replaced before encoding. Empty text sends no
                            // payload bytes.
                            payload_lenght = textbox_item.Text.Length;
                            string tmp = textbox_item.Text.Replace("€", "ı");
                            Array.Copy(Encoding.GetEncoding(850).GetBytes(tmp), 0, tx_buffer, 5, payload_lenght);
                        }

                        tx_buffer[0] = HEADER; //HEADER
                        // Length counts the command, the two argument bytes and the payload.
                        tx_buffer[1] = Convert.ToByte(3 + payload_lenght);
                        tx_buffer[2] = CMD_WRITE;
                       
                        // PickTBARGS fills bytes 3 and 4; a name it does not know yields nothing,
                        // leaving both bytes 0.
                        Array.Copy(PickTBARGS(textbox_item).ToArray(), 0, tx_buffer, 3, PickTBARGS(textbox_item).ToArray().Length);

                        if (testEnable)
                        {
                            // A first argument of 0 (CONFIG, the same value as COMMON_LINE)
                            // becomes CONFIG_TEST and any button number becomes BUTTON_TEST; the
                            // field byte in position 4 is unchanged.
                            if(tx_buffer[3] == CONFIG)
                            {
                                tx_buffer[3] = CONFIG_TEST;
                            }
                            else
                            {
                                tx_buffer[3] = BUTTON_TEST;
                            }
                        }

                        // The checksum covers length, command, arguments and payload and follows
                        // the payload; five characters of text give length 8, checksum bytes 10
                        // and 11, EOF at 12 and 13 bytes written.
                        Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 5 + payload_lenght, CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray().Length);
                        tx_buffer[7 + payload_lenght] = EOF;

                        UART.Write(tx_buffer, 0, (8 + payload_lenght));
                        UART_PB.Value += pbValue;
                        flagACK = false;
                        await PutTaskDelay();
                    }
                    else
                    {
                        flagERROR = true;
                    }
                }
               
                // Only radio buttons that are checked produce a frame.
                foreach (RadioButton radiobutton_item in radiobutton_list)
                {
                    if (radiobutton_item.IsChecked == true)
                    {
                        if (flagACK)
                        {
                            Array.Clear(tx_buffer, 0, tx_buffer.Length);
                            tx_buffer[0] = HEADER;
                            tx_buffer[1] = 0x04;
                            tx_buffer[2] = CMD_WRITE;
                            tx_buffer[3] = CONFIG;

                            if (testEnable)
                            {
                                tx_buffer[3] = CONFIG_TEST;
                            }

                            tx_buffer[4] = TICKET_SIZE;
                            // Keeps only the digits of the radio button's content and sends them
                            // as one byte, so content with 5 and 8 among other characters gives
                            // 58; content with no digits or a value above 255 throws into the
                            // catch block.
                            String numberOnly = Regex.Replace(radiobutton_item.Content.ToString(), "[^0-9]", "");
                            tx_buffer[5] = Convert.ToByte(Int32.Parse(numberOnly));
                            // Length 4 counts CMD_WRITE, CONFIG or CONFIG_TEST, TICKET_SIZE and
                            // the value; the checksum over bytes 1 to 5 fills bytes 6 and 7, EOF
                            // is byte 8.
                            Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 6, CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray().Length);
                            tx_buffer[8] = EOF;
                            UART.Write(tx_buffer, 0, 9);
                            UART_PB.Value += pbValue;
                            flagACK = false;
                            await PutTaskDelay(); 
                        }
                        else
                        {
                            flagERROR = true;
                        }
                    }
                }

                foreach (CheckBox checkbox_item in checkbox_list)
                {
                    if (flagACK)
                    {
                        Array.Clear(tx_buffer, 0, tx_buffer.Length);
                        tx_buffer[0] = HEADER;
                        tx_buffer[1] = 0x04;
                        tx_buffer[2] = CMD_WRITE;
                        tx_buffer[3] = CONFIG;

                        if (testEnable)
                        {
                            tx_buffer[3] = CONFIG_TEST;
                        }

                        // A check box with a digit in its name becomes a per-button state frame
                        // whose first argument is the number parsed from its content, so that
                        // content must be a plain number; other check boxes are matched by exact
                        // name, and a name not listed keeps field byte 0.
                        if (Regex.IsMatch(checkbox_item.Name, "([0-9]{1,2})"))
                        {
                            tx_buffer[3] = Convert.ToByte(int.Parse(checkbox_item.Content.ToString()));

                            if (testEnable)
                            {
                                tx_buffer[3] = BUTTON_TEST;
                            }

                            tx_buffer[4] = BUTTON_STATE;
                        }
                        else if (checkbox_item.Name == "Ticket_Number_CB")
                        {
                            tx_buffer[4] = TICKET_NUMBER;
                        }
                        else if (checkbox_item.Name == "Security_Code_CB")
                        {
                            tx_buffer[4] = SECURITY_CODE;
                        }
                        else if (checkbox_item.Name == "Time_CB")
                        {
                            tx_buffer[4] = DATA_TIME_CB;
                        }
                        else if (checkbox_item.Name == "VAT_CB")
                        {
                            tx_buffer[4] = IVA;
                        }

                        // Checked sends 1; unchecked or indeterminate sends 0.
                        if (checkbox_item.IsChecked == true)
                        {
                            tx_buffer[5] = 0x01;
                        }
                        else
                        {
                            tx_buffer[5] = 0x00;
                        }

                        Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 6, CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray().Length);
                        tx_buffer[8] = EOF;
                        UART.Write(tx_buffer, 0, 9);
                        UART_PB.Value += pbValue;
                        flagACK = false;
                        await PutTaskDelay();
                    }
                    else
                    {
                        flagERROR = true;
                    }
                }

                // Test mode ends with a CMD_ACTION TEST_BUTTON frame of length 2 and no payload (7
                // bytes); normal mode ends with CMD_STOP of length 1 (6 bytes). Either is skipped,
                // with flagERROR set, once a reply was missed.
                if (testEnable && flagACK)
                {
                    Array.Clear(tx_buffer, 0, tx_buffer.Length);

                    tx_buffer[0] = HEADER;
                    tx_buffer[1] = 0x02;
                    tx_buffer[2] = CMD_ACTION;
                    tx_buffer[3] = TEST_BUTTON;
                    Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 4, 2);
                    tx_buffer[6] = EOF;
                    UART.Write(tx_buffer, 0, 7);
                    UART_PB.Value += pbValue;
                    flagACK = false;
                    await PutTaskDelay();
                }
                else if(!testEnable && flagACK)
                {
                    Array.Clear(tx_buffer, 0, tx_buffer.Length);
                    tx_buffer[0] = HEADER;
                    tx_buffer[1] = 0x1;
                    tx_buffer[2] = CMD_STOP;
                    Array.Copy(CRCCalc(tx_buffer, 1, 1 + tx_buffer[1]).ToArray(), 0, tx_buffer, 3, 2);
                    tx_buffer[5] = EOF;
                    UART.Write(tx_buffer, 0, 6);
                    UART_PB.Value += pbValue;
                    flagACK = false;
                    await PutTaskDelay();
                }
                else
                {
                    flagERROR = true;
                }
                if (flagERROR)
                {
                    MessageBox.Show(this,this.FindResource("MessageBoxError").ToString(), "File transfer status");
                }
                else
                {
                    MessageBox.Show(this,this.FindResource("MessageBoxSuccess").ToString(), "File transfer status");
                }

                UART_PB.Value = 0;
                flagACK = true;
                // The lists narrowed for test mode are put back.
                textbox_list = bkp_texbox_list;
                checkbox_list = bkp_checkbox_list;
            }
            catch
            {
                // Covers non-numeric check box content, text longer than the buffer allows and a
                // closed or unset port.
                UART_PB.Value = 0;
                MessageBox.Show(this,this.FindResource("MessageBoxSendParameters").ToString(), "File transfer status");
            }
            Status_Send_Buttons(true);
        }

        /// <summary>
        /// Maps a text box name to the two argument bytes of its frame: a target (COMMON_LINE,
        /// TICKET_SIZE or a button number) and a field id. Linea1 to Linea5 pair COMMON_LINE with a
        /// common field id, Linea6 to Linea10 pair TICKET_SIZE with BUTTON_LINE5 to BUTTON_LINE9,
        /// and LineN_TB_BTm pairs BUTTON_m with BUTTON_PRICE for N = 1 or with the button line id
        /// for N − 1 otherwise, so "Line4_TB_BT12" yields 0x0C and 19. As an iterator it is
        /// recomputed each time SendParameters enumerates it.
        /// </summary>
        private static IEnumerable<byte> PickTBARGS(TextBox textbox_item)
        {
            switch (textbox_item.Name)
            {
                // Linea1 yields 0 and 0, since both bytes are COMMON_LINE.
                case "Linea1_TB_Common":
                    yield return COMMON_LINE;
                    yield return COMMON_LINE;
                    break;
                case "Linea2_TB_Common":
                    yield return COMMON_LINE;
                    yield return CURRENCY;
                    break;
                case "Linea3_TB_Common":
                    yield return COMMON_LINE;
                    yield return Z_TITLE_REPORT;
                    break;
                case "Linea4_TB_Common":
                    yield return COMMON_LINE;
                    yield return Z_SUBTITLE_REPORT;
                    break;
                case "Linea5_TB_Common":
                    yield return COMMON_LINE;
                    yield return KIND_IVA;
                    break;
                // These five use TICKET_SIZE as the target byte; CreateList removes the same five
                // text boxes from textbox_list.
                case "Linea6_TB_Common":
                    yield return TICKET_SIZE;
                    yield return BUTTON_LINE5;
                    break;
                case "Linea7_TB_Common":
                    yield return TICKET_SIZE;
                    yield return BUTTON_LINE6;
                    break;
                case "Linea8_TB_Common":
                    yield return TICKET_SIZE;
                    yield return BUTTON_LINE7;
                    break;
                case "Linea9_TB_Common":
                    yield return TICKET_SIZE;
                    yield return BUTTON_LINE8;
                    break;
                case "Linea10_TB_Common":
                    yield return TICKET_SIZE;
                    yield return BUTTON_LINE9;
                    break;
                // Every button block follows the same pattern of sixteen blocks with ten cases
                // each; adding a line or a button means adding matching cases here.
                case "Line1_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT1":
                    yield return BUTTON_1;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT2":
                    yield return BUTTON_2;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT3":
                    yield return BUTTON_3;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT4":
                    yield return BUTTON_4;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT5":
                    yield return BUTTON_5;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT6":
                    yield return BUTTON_6;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT7":
                    yield return BUTTON_7;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT8":
                    yield return BUTTON_8;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT9":
                    yield return BUTTON_9;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT10":
                    yield return BUTTON_10;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT11":
                    yield return BUTTON_11;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT12":
                    yield return BUTTON_12;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT13":
                    yield return BUTTON_13;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT14":
                    yield return BUTTON_14;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT15":
                    yield return BUTTON_15;
                    yield return BUTTON_LINE9;
                    break;
                case "Line1_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_PRICE;
                    break;
                case "Line2_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE1;
                    break;
                case "Line3_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE2;
                    break;
                case "Line4_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE3;
                    break;
                case "Line5_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE4;
                    break;
                case "Line6_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE5;
                    break;
                case "Line7_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE6;
                    break;
                case "Line8_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE7;
                    break;
                case "Line9_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE8;
                    break;
                case "Line10_TB_BT16":
                    yield return BUTTON_16;
                    yield return BUTTON_LINE9;
                    break;
                // Unknown names yield no bytes, and SendParameters then leaves both argument bytes
                // at 0.
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns a plain 16-bit sum of number bytes starting at index, high byte first; a sum
        /// above 65535 keeps only its lower 16 bits. Bytes 0x08, 0x00 and 0x06 sum to 14, giving
        /// 0x00 0x0E. Each call to ToArray on the result runs the loop again.
        /// </summary>
        private static IEnumerable<byte> CRCCalc(byte[] array, int index, int number)
        {
            int tmp_CRC = 0;

            for (int j = 0; j < number; j++)
            {
                tmp_CRC = tmp_CRC + (array[index + j]);
            }

            yield return (byte)(tmp_CRC >> 8);
            yield return (byte)(tmp_CRC);
        }

        /// <summary>
        /// Locks or unlocks every send button and the tab control together, so no other transfer
        /// can start and the tab selection cannot change while the shared flags are in use; the LED
        /// text switches between the sending and connected resources.
        /// </summary>
        private void Status_Send_Buttons(bool value)
        {
            Send_Parameters.IsEnabled = value;
            Send_Logo.IsEnabled = value;
            Send_Date_Time.IsEnabled = value;
            Test_Ticket.IsEnabled = value;
            Default_Printer.IsEnabled = value;
            MainTab.IsEnabled = value;
            if(value)
            {
                LedUART.Content = this.FindResource("LedUARTOn");
            }
            else
            {
                LedUART.Content = this.FindResource("LedUARTSending");
            }
            

        }

        /// <summary>
        /// Loads a BMP file as the logo if it fits the current size limits, shows it, keeps it for
        /// saving and converts it to the bytes Send_Logo_Click transmits.
        /// </summary>
        private void Load_Img_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog open_file_dialog = new OpenFileDialog
            {
                Title = "Select a picture",
                Filter = "Windows bitmap (*.bmp)|*.bmp"
            };

            try
            {
                if (open_file_dialog.ShowDialog() == true)
                {
                    Bitmap tmpData = new Bitmap(open_file_dialog.FileName);

                    int maxWidth = 0;

                    // The nightclub limit is 440 − 7 = 433 pixels wide; the fair limit is the full
                    // 560. Any other width_IMG leaves the limit at 0, so every image is rejected.
                    if (width_IMG == WIDTH_NIGHTCLUB_IMG)
                    {
                        maxWidth = width_IMG - 7;
                    }

                    if (width_IMG == WIDTH_FAIR_IMG)
                    {
                        maxWidth = width_IMG;
                    }

                    if ((tmpData.Width <= maxWidth) && (tmpData.Height <= height_IMG))
                    {
                        // Two separate BitmapImage objects are made from the same file, one kept
                        // for saving and one shown.
                        bitmapData = new BitmapImage(new System.Uri(open_file_dialog.FileName));
                        Logo.Source = new BitmapImage(new System.Uri(open_file_dialog.FileName));
                        // The conversion reads the GDI+ bitmap, so it must run before the Dispose
                        // below.
                        imgArrayFormated = ToBytes(new System.Collections.BitArray(BitmapToBitsArray(tmpData))).ToArray();
                    }
                    else
                    {
                        MessageBox.Show(this,this.FindResource("MessageBoxIMGError").ToString(), "Error");
                    }
                    // Disposed on both branches; a file that cannot be decoded throws before this
                    // and lands in the catch block.
                    tmpData.Dispose();
                }
            }
            catch
            {
                MessageBox.Show(this,this.FindResource("MessageBoxLoadIMGError").ToString(), "Error");
            }
        }

        /// <summary>
        /// Builds a bit array of exactly width_IMG × height_IMG bits whatever the image size: pure
        /// black pixels become 1, pure white and every other colour stay 0, and bits beyond the
        /// image's edges stay 0.
        /// </summary>
        public System.Collections.BitArray BitmapToBitsArray(Bitmap bitmapImg)
        {
            System.Collections.BitArray bits = new System.Collections.BitArray(width_IMG * height_IMG);
            // Fair layout is column-major with 280 bits per column, so pixel (2, 5) becomes bit 5
            // + 2 × 280 = 565.
            if (width_IMG == WIDTH_FAIR_IMG && height_IMG == HEIGHT_FAIR_IMG)
            {
                for (int x = 0; x < bitmapImg.Width; x++)
                {
                    for (int y = 0; y < bitmapImg.Height; y++)
                    {
                        System.Drawing.Color pixel = bitmapImg.GetPixel(x, y);

                        if (pixel.ToArgb() == System.Drawing.Color.Black.ToArgb())
                        {
                            bits[y + (x * height_IMG)] = true;
                        }
                        else if (pixel.ToArgb() == System.Drawing.Color.White.ToArgb())
                        {
                            bits[y + (x * height_IMG)] = false;
                        }
                    }
                }
            }
            else if (width_IMG == WIDTH_NIGHTCLUB_IMG && height_IMG == HEIGHT_NIGHTCLUB_IMG)
            {
                // Nightclub layout is row-major with 440 bits per row, taken bottom row first: for
                // a 100-row image, source row 99 fills row 0 and rows 100 to 156 stay 0.
                for (int y = 0; y < bitmapImg.Height; y++)
                {
                    for (int x = 0; x < bitmapImg.Width; x++)
                    {
                        System.Drawing.Color pixel = bitmapImg.GetPixel(x, (bitmapImg.Height) - y - 1);

                        if (pixel.ToArgb() == System.Drawing.Color.Black.ToArgb())
                        {
                            bits[x + (y * width_IMG)] = true;
                        }
                        else if (pixel.ToArgb() == System.Drawing.Color.White.ToArgb())
                        {
                            bits[x + (y * width_IMG)] = false;
                        }
                    }
                }
            }
            return bits;
        }

        /// <summary>
        /// Packs bits into bytes, eight at a time in order: with MSB the first bit of each group
        /// lands in bit 7, otherwise in bit 0. Bit 565 falls into byte 70 at position 5 of its
        /// group, which becomes mask 0x04 with MSB.
        /// </summary>
        public static IEnumerable<byte> ToBytes(System.Collections.BitArray bits, bool MSB = true)
        {
            var index = 7;
            byte cur = 0;
            foreach (bool bit in bits)
            {
                if (bit) cur |= MSB ? (byte)(1 << index) : (byte)(1 << (7 - index));
                if (index == 0)
                {
                    yield return cur;
                    index = 8;
                    cur = 0;
                }
                index--;
            }
            // A trailing group of fewer than eight bits is emitted with its low bits zero; an
            // empty array yields no bytes.
            if (index < 7) yield return cur;
        }

        /// <summary>
        /// Each button check box handler passes its own number as text to Buttons_check_tb.
        /// </summary>
        private void Button1_CB_Click(object sender, RoutedEventArgs e)
        {
           Buttons_check_tb("1");
        }

        private void Button2_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("2");
        }

        private void Button3_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("3");
        }

        private void Button4_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("4");
        }

        private void Button5_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("5");
        }

        private void Button6_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("6");
        }

        private void Button7_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("7");
        }

        private void Button8_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("8");
        }

        private void Button9_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("9");
        }

        private void Button10_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("10");
        }

        private void Button11_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("11");
        }

        private void Button12_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("12");
        }

        private void Button13_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("13");
        }

        private void Button14_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("14");
        }

        private void Button15_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("15");
        }

        private void Button16_CB_Click(object sender, RoutedEventArgs e)
        {
            Buttons_check_tb("16");
        }

        /// <summary>
        /// For the check box named "Button" + number + "_CB", adds the enabled text boxes of tab
        /// "Button" + number + "Tab" to textbox_list when it is checked, or removes every text box
        /// whose name ends with "BT" + number when it is unchecked.
        /// </summary>
        private void Buttons_check_tb(string number)
        {

            List<TextBox> tmp = new List<TextBox>();

            foreach (CheckBox checkbox_item in checkbox_list)
            {
                if (checkbox_item.Name == "Button" + number + "_CB" && checkbox_item.IsChecked == true)
                {
                    List<TabItem> tab_item = new List<TabItem>();
                    // Starts as an empty tab, so when no tab has the expected name nothing is
                    // added.
                    TabItem tabItem = new TabItem();
                    FindVisualChildren(tab_item, MainTab);
                    foreach (TabItem tabitem_item in tab_item)
                    {
                        if (tabitem_item.Name == "Button" + number + "Tab")
                        {
                            tabItem = tabitem_item;
                        }
                    }
                    FindVisualChildren(tmp, tabItem);
                    foreach (TextBox txtbox_item in tmp)
                    {
                        // Boxes already in the list are skipped so repeated checks do not add
                        // duplicates; disabled boxes are never added.
                        if (!textbox_list.Contains(txtbox_item) && txtbox_item.IsEnabled == true)
                        {
                            textbox_list.Add(txtbox_item);
                        }
                    }
                }
                if (checkbox_item.Name == "Button" + number + "_CB" && checkbox_item.IsChecked == false)
                {
                    for (int i = 0; i < textbox_list.Count; i++)
                    {
                        // EndsWith keeps the match exact, so "BT1" does not remove
                        // "Line1_TB_BT11"; the index steps back after each removal because the
                        // next item shifts into position i.
                        if (textbox_list[i].Name.EndsWith("BT" + number))
                        {
                            textbox_list.Remove(textbox_list[i]);
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each ticket size radio button rebuilds the button text boxes when it loses focus.
        /// </summary>
        private void Ticket_Size1_RB_LostFocus(object sender, RoutedEventArgs e)
        {
            RegenTextboxList();
        }

        private void Ticket_Size2_RB_LostFocus(object sender, RoutedEventArgs e)
        {
            RegenTextboxList();
        }

        private void Ticket_Size3_RB_LostFocus(object sender, RoutedEventArgs e)
        {
            RegenTextboxList();
        }

        /// <summary>
        /// Removes every per-button text box and re-adds those of each checked check box by its
        /// number.
        /// </summary>
        public void RegenTextboxList()
        {
            textbox_list.Where(x => x.Name.Contains("TB_BT")).ToList().ForEach(x => textbox_list.Remove(x));
            foreach (CheckBox checkbox_item in checkbox_list)
            {
                if (checkbox_item.IsChecked == true)
                {
                    // Names without digits give an empty string, which matches no "Button_CB"
                    // check box, so such check boxes add nothing.
                    Buttons_check_tb(System.Text.RegularExpressions.Regex.Match(checkbox_item.Name, @"\d+").Value);
                }
            }
        }

        /// <summary>
        /// Rebuilds controls_list from the current lists, so only controls in textbox_list,
        /// radiobutton_list and checkbox_list are saved. Text boxes store their text, the others
        /// store IsChecked as "True" or "False", which Load_Click compares against.
        /// </summary>
        private void GetData()
        {
            controls_list.Clear();
            foreach (var item in textbox_list)
            {
                Controls x = new Controls();
                x.ControlName = item.Name;
                x.ControlType = item.GetType().Name;
                x.ControlData = item.Text;
                controls_list.Add(x);
            }

            foreach (var item in radiobutton_list)
            {
                Controls x = new Controls();
                x.ControlName = item.Name;
                x.ControlType = item.GetType().Name;
                x.ControlData = item.IsChecked.ToString();
                controls_list.Add(x);
            }

            foreach (var item in checkbox_list)
            {
                Controls x = new Controls();
                x.ControlName = item.Name;
                x.ControlType = item.GetType().Name;
                x.ControlData = item.IsChecked.ToString();
                controls_list.Add(x);
            }
        }

        /// <summary>
        /// Applies saved entries back to controls found by name through FindName; every saved name
        /// must resolve to a control of the saved type. With clean set the saved values are
        /// ignored: text boxes are emptied, radio buttons unchecked, and check boxes unchecked
        /// except those whose name contains "Button", which are checked.
        /// </summary>
        private void GiveData(List<Controls> controls, bool clean = false)
        {
            foreach (var item in controls.Where(x => x.ControlType == "TextBox"))
            {
                TextBox textbox = (TextBox)FindName(item.ControlName);
                if(clean)
                {
                    textbox.Text = string.Empty;
                }
                else if (item != null)
                {
                    textbox.Text = item.ControlData;
                }
            }

            foreach (var item in controls.Where(x => x.ControlType == "RadioButton"))
            {
                RadioButton radio_button = (RadioButton)FindName(item.ControlName);
                if (clean)
                {
                    radio_button.IsChecked = false;
                }
                else if (item != null)
                {
                    radio_button.IsChecked = Convert.ToBoolean(item.ControlData);
                }
            }

            foreach (var item in controls.Where(x => x.ControlType == "CheckBox"))
            {
                CheckBox check_box = (CheckBox)FindName(item.ControlName);
                if (clean)
                {
                    check_box.IsChecked = false;
                    if(check_box.Name.Contains("Button"))
                    {
                        check_box.IsChecked = true;
                    }
                    
                }
                else if (item != null)
                {
                    check_box.IsChecked = Convert.ToBoolean(item.ControlData);
                }
            }
        }

        /// <summary>
        /// XORs every UTF-16 character with the key and keeps the low 16 bits, so applying it twice
        /// with the same key returns the input: 'A' (0x41) with key 3 becomes 'B' (0x42) and then
        /// 'A' again. The same method is used for saving and loading.
        /// </summary>
        public string EncryptDecrypt(string szPlainText, int szEncryptionKey)
        {
            StringBuilder szInputStringBuild = new StringBuilder(szPlainText);
            StringBuilder szOutStringBuild = new StringBuilder(szPlainText.Length);
            char Textch;

            for (int iCount = 0; iCount < szPlainText.Length; iCount++)
            {
                Textch = szInputStringBuild[iCount];
                Textch = (char)(Textch ^ szEncryptionKey);
                szOutStringBuild.Append(Textch);
            }
            return szOutStringBuild.ToString();
        }

        /// <summary>
        /// Serialises the control entries and bitmapData to an XML string, XORs it with keyTest and
        /// writes it over filename.
        /// </summary>
        public void SaveData(List<Controls> controlslist, string filename)
        {
            SerializedData data = new SerializedData();
            data.SerializedControls = controlslist;
            data.Image = bitmapData;
            
            XmlSerializer xsSubmit = new XmlSerializer(data.GetType());

            string modifiedString = "";
            using (var sww = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sww))
                {
                    xsSubmit.Serialize(writer, data);
                    // The XML is read from the StringWriter and passed through EncryptDecrypt
                    // before anything reaches the file.
                    string xml = sww.ToString();
                    modifiedString = EncryptDecrypt(xml, keyTest);
                    System.IO.File.WriteAllText(filename, modifiedString);
                }
            }
        }

        /// <summary>
        /// Reverses SaveData: reads the file, XORs it back with keyTest and deserialises the
        /// result; any failure propagates to Load_Click's catch block.
        /// </summary>
        public SerializedData LoadData(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializedData));
            string text = System.IO.File.ReadAllText(filename);
            string modifiedString = EncryptDecrypt(text, keyTest);

            SerializedData data;
            using (TextReader reader = new StringReader(modifiedString))
            {
                data = (SerializedData)serializer.Deserialize(reader);
            }
            return data;
        }
    }
}
