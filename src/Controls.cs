/*
 * Defines the plain data types and WPF helpers of the labeller. SerializedData is a container for
 * XmlSerializer that carries a list of name/type/data control records plus an image, which travels
 * as PNG bytes. LedControl is a CheckBox with bindable on and off brushes. Three ValidationRule
 * classes check currency, VAT and price text against fixed patterns. RestrictionTextBox is a
 * bindable holder for sixteen price strings, a VAT string and a currency string, and it raises
 * PropertyChanged on every set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QR7Labeller
{
  public class AppTypeClass
  {
    public string AppType { get; set; }
  }

  /// <summary>
  /// The XmlSerializer attributes below decide the XML shape: Image is skipped, and ImageBuffer
  /// carries the same picture under an element named Image.
  /// </summary>
  public class SerializedData
  {
    #region Singleton 

    /// <summary>
    /// Starts as an empty list, so a new instance serializes with no controls rather than null; the
    /// setter can still replace it with anything, including null.
    /// </summary>
    private List<Controls> serializedControls = new List<Controls>();

    /// <summary>
    /// Gets or sets the serialized controls.
    /// </summary>
    /// <value>
    /// The serialized controls.
    /// </value>
    public List<Controls> SerializedControls
    {
      get { return serializedControls; }
      set { serializedControls = value; }
    }

    /// <summary>
    /// Gets or sets the image.
    /// </summary>
    /// <value>
    /// The image.
    /// </value>
    [System.Xml.Serialization.XmlIgnore]
    public System.Windows.Media.Imaging.BitmapSource Image { get; set; }

    /// <summary>
    /// serialized alternative as byte stream, as XML cannot serialize BitmapSource
    /// </summary>
    [System.Xml.Serialization.XmlElement("Image")]
    public byte[] ImageBuffer
    {
      // A fresh PNG is encoded on every read, so each serialization pass pays the cost of
      // encoding; a null Image yields null.
      get
      {
        byte[] buffer = null;
        if (Image != null)
        {
          using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
          {
            // PNG is lossless, so a saved image decodes back to the same pixels.
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(Image));
            encoder.Save(ms);
            // ToArray copies the bytes out before the using block disposes the stream.
            buffer = ms.ToArray();
          }
        }
        return buffer;
      }
      set
      {
        // A null buffer clears Image instead of trying to decode.
        if (value == null)
        {Image = null; return;}

        using (System.IO.MemoryStream ms = new System.IO.MemoryStream(value))
        {
          // OnLoad makes the decoder read all pixels now, so the frame stays usable after the
          // MemoryStream is disposed at the end of the using block.
          var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(ms, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
          // Only the first frame is kept; any further frames in the data are dropped.
          Image = decoder.Frames[0];
        }

      }
    }
    #endregion
  }

  public class LedCheckedClass
  {
    public bool LedChecked { get; set; }
  }

  /// <summary>
  /// A CheckBox whose look comes from a style keyed to this type; the two brushes give the colours
  /// for the checked and unchecked states to that style.
  /// </summary>
  public class LedControl : CheckBox
  {
    public static readonly DependencyProperty OnColorProperty;
    public static readonly DependencyProperty OffColorProperty;

    static LedControl()
    {
      // Green and Red are the defaults when no OnColor or OffColor is set in XAML or through a
      // binding.
      OnColorProperty = DependencyProperty.Register("OnColor", typeof(Brush), typeof(LedControl), new PropertyMetadata(Brushes.Green));

      OffColorProperty = DependencyProperty.Register("OffColor", typeof(Brush), typeof(LedControl), new PropertyMetadata(Brushes.Red));

      // WPF then looks for a style keyed by LedControl instead of using the CheckBox style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(LedControl), new FrameworkPropertyMetadata(typeof(LedControl)));
    }
    /// <summary>
    /// Bindings and styles call GetValue and SetValue directly, so logic added to these wrappers
    /// would not run for them.
    /// </summary>
    public Brush OnColor
    {
      get { return (Brush)GetValue(OnColorProperty); }
      set { SetValue(OnColorProperty, value); }
    }
    public Brush OffColor
    {
      get { return (Brush)GetValue(OffColorProperty); }
      set { SetValue(OffColorProperty, value); }
    }
  }
}

#region Input validation

namespace QR7Labeller
{
  using System.Text.RegularExpressions;
  using System.Windows.Controls;
  using System.Globalization;

  /// <summary>
  /// Accepts empty text, exactly three capital letters such as "EUR", or one of the listed
  /// two-character and one-character codes.
  /// </summary>
  public class CurrentValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // A value that is not a string becomes null through "as" and counts as valid. Because
      // [/E]{2} is a character class, it matches any two of "/" and "E": "/E" passes, and so do
      // "E/" and "EE".
      if (string.IsNullOrEmpty(value as string) ||
          Regex.IsMatch(value.ToString(), "^(?:[A-Z]{3})$") ||
          Regex.IsMatch(value.ToString(), "^(?:[/E]{2})$") ||
          Regex.IsMatch(value.ToString(), "^(?:[/P]{2})$") ||
          Regex.IsMatch(value.ToString(), "^(?:[$]{1})$") ||
          Regex.IsMatch(value.ToString(), "^(?:[€]{1})$") ||
          Regex.IsMatch(value.ToString(), "^(?:[£]{1})$") )
       { return new ValidationResult(true, null); }

      // The lines of the message are separated with bare \r characters.
      return new ValidationResult(false, "Please enter three letters to represent a currency.\r" +
                                           "\r" +
                                           "For example:\r- EUR\r- USD\r- GBP\r" +
                                           "\r" +
                                           "The following special characters can be used:\r- /E = € = €\r- /P = £ = £\r- $ = $");
    }
  }

  public class VATValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // The pattern allows zero to two digits, then an optional comma followed by one digit.
      // "19,5", "7" and ",5" pass; "100" and "19,55" fail. cultureInfo is not consulted, so the
      // separator is always a comma.
      if (string.IsNullOrEmpty(value as string) ||
          Regex.IsMatch(value.ToString(), "^(?:[0-9]{0,2}([,][0-9]{1})?)$"))
        return new ValidationResult(true, null);

      return new ValidationResult(false, "Please use the format below: 00,0");
    }
  }

  public class PriceValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // The pattern allows up to twelve digits, an optional comma, then one or two digits.
      // "1234,56", "5" and ",5" pass; "1,234" fails because three digits follow the comma. With no
      // comma, up to fourteen digits are accepted.
      if (string.IsNullOrEmpty(value as string) ||
          Regex.IsMatch(value.ToString(), "^(?:[0-9]{0,12}[,]?[0-9]{1,2})$"))
        return new ValidationResult(true, null);

      return new ValidationResult(false, "Please use the format below: 0000,00");
    }
  }
  #endregion

  #region currency restrinctions

  /// <summary>
  /// RestrictionTextBox class
  /// </summary>
  public class RestrictionTextBox : System.ComponentModel.INotifyPropertyChanged
  {
    #region Singleton

    #region Text Box variables

    // price's variables
    private string priceTB1 = "0,00";
    /// <summary>
    /// Every price field starts as "0,00", which the price rule accepts. vat and current start
    /// null, which the VAT and currency rules treat as empty and valid.
    /// </summary>
    private string priceTB2 = "0,00";
    private string priceTB3 = "0,00";
    private string priceTB4 = "0,00";
    private string priceTB5 = "0,00";
    private string priceTB6 = "0,00";
    private string priceTB7 = "0,00";
    private string priceTB8 = "0,00";
    private string priceTB9 = "0,00";
    private string priceTB10 = "0,00";
    private string priceTB11 = "0,00";
    private string priceTB12 = "0,00";
    private string priceTB13 = "0,00";
    private string priceTB14 = "0,00";
    private string priceTB15 = "0,00";
    private string priceTB16 = "0,00";
    // vat
    private string vat;
    // currency symbol
    private string current;

    #endregion

    #region Text Box properties

    // price's properties
    public string PriceTB1
    {
      get
      {
        return this.priceTB1;
      }
      set
      {
        this.priceTB1 = value;
        // The string must match the property name exactly, or bound targets will not refresh; the
        // event is raised even when the value is unchanged.
        this.OnPropertyChanged("PriceTB1");
      }
    }

    public string PriceTB2
    {
      get
      {
        return this.priceTB2;
      }
      set
      {
        this.priceTB2 = value;
        this.OnPropertyChanged("PriceTB2");
      }
    }

    public string PriceTB3
    {
      get
      {
        return this.priceTB3;
      }
      set
      {
        this.priceTB3 = value;
        this.OnPropertyChanged("PriceTB3");
      }
    }

    public string PriceTB4
    {
      get
      {
        return this.priceTB4;
      }
      set
      {
        this.priceTB4 = value;
        this.OnPropertyChanged("PriceTB4");
      }
    }

    public string PriceTB5
    {
      get
      {
        return this.priceTB5;
      }
      set
      {
        this.priceTB5 = value;
        this.OnPropertyChanged("PriceTB5");
      }
    }

    public string PriceTB6
    {
      get
      {
        return this.priceTB6;
      }
      set
      {
        this.priceTB6 = value;
        this.OnPropertyChanged("PriceTB6");
      }
    }

    public string PriceTB7
    {
      get
      {
        return this.priceTB7;
      }
      set
      {
        this.priceTB7 = value;
        this.OnPropertyChanged("PriceTB7");
      }
    }

    public string PriceTB8
    {
      get
      {
        return this.priceTB8;
      }
      set
      {
        this.priceTB8 = value;
        this.OnPropertyChanged("PriceTB8");
      }
    }

    public string PriceTB9
    {
      get
      {
        return this.priceTB9;
      }
      set
      {
        this.priceTB9 = value;
        this.OnPropertyChanged("PriceTB9");
      }
    }

    public string PriceTB10
    {
      get
      {
        return this.priceTB10;
      }
      set
      {
        this.priceTB10 = value;
        this.OnPropertyChanged("PriceTB10");
      }
    }

    public string PriceTB11
    {
      get
      {
        return this.priceTB11;
      }
      set
      {
        this.priceTB11 = value;
        this.OnPropertyChanged("PriceTB11");
      }
    }

    public string PriceTB12
    {
      get
      {
        return this.priceTB12;
      }
      set
      {
        this.priceTB12 = value;
        this.OnPropertyChanged("PriceTB12");
      }
    }

    public string PriceTB13
    {
      get
      {
        return this.priceTB13;
      }
      set
      {
        this.priceTB13 = value;
        this.OnPropertyChanged("PriceTB13");
      }
    }

    public string PriceTB14
    {
      get
      {
        return this.priceTB14;
      }
      set
      {
        this.priceTB14 = value;
        this.OnPropertyChanged("PriceTB14");
      }
    }

    public string PriceTB15
    {
      get
      {
        return this.priceTB15;
      }
      set
      {
        this.priceTB15 = value;
        this.OnPropertyChanged("PriceTB15");
      }
    }

    public string PriceTB16
    {
      get
      {
        return this.priceTB16;
      }
      set
      {
        this.priceTB16 = value;
        this.OnPropertyChanged("PriceTB16");
      }
    }

    // vat
    public string Vat
    {
      get { return this.vat; }
      set
      {
        this.vat = value;
        // Raised the same way as for the prices, so a field bound to Vat under VATValidationRule
        // updates as soon as this is set.
        this.OnPropertyChanged("Vat");
      }
    }

    // currency symbol
    public string Current
    {
      get { return this.current; }
      set
      {
        this.current = value;
        // A field bound to Current under CurrentValidationRule refreshes when this is set.
        this.OnPropertyChanged("Current");
      }
    }


    #endregion

    #region Event support

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Public, so outside code can force a refresh of any named property; with no subscribers it
    /// does nothing.
    /// </summary>
    public void OnPropertyChanged(string name)
    {
      // The event field is null until a handler subscribes, so it is checked before it is invoked.
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
      }
    }
    #endregion

    #endregion
  }
  #endregion

  #region TAG Controls definition

  /// <summary>
  /// One record in SerializedControls. XmlSerializer writes each one as an element with
  /// ControlName, ControlType and ControlData children, which are the public property names.
  /// </summary>
  public class Controls
  {
    #region Singleton

    /// <summary>
    /// All three backing fields default to null until they are set, and no check is made on what
    /// they hold.
    /// </summary>
    private string name;
    private string type;
    private string data;

    /// <summary>
    /// Gets or sets the name of the control.
    /// </summary>
    /// <value>The name of the control.</value>
    public string ControlName
    {
      get { return this.name; }
      set { this.name = value; }
    }
    /// <summary>
    /// Gets or sets the type of the control.
    /// </summary>
    /// <value>The type of the control.</value>
    public string ControlType
    {
      get { return this.type; }
      set { this.type = value; }
    }
    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    /// <value>The data.</value>
    public string ControlData
    {
      get { return this.data; }
      set { this.data = value; }
    }

    #endregion 
  }

  #endregion

}
