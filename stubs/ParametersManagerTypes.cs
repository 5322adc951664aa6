// Stand-in for the framework's parameter descriptors and attributes, written from the brick's
// calls: typed values with labels, ranges, boolean properties and change events. The real
// parameters manager describes every parameter of a device; this one keeps what a model file
// gives it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ParametersManager.Descriptors.DataTypes;
using ParametersManager.Descriptors.DataTypes.Enums;

namespace ParametersManager.Descriptors.DataTypes
{
   /// <summary>
   /// The type of an attribute's value, with the labels of its labelled codes.
   /// </summary>
   public abstract class DataType
   {
      protected DataType(string labels)
      {
         Labels = ParseLabels(labels);
      }

      public Dictionary<int, string> Labels { get; private set; }

      /// <summary>
      /// Reads labels written "code:label|code:label", for instance "0:OEM|1:CUS".
      /// </summary>
      internal static Dictionary<int, string> ParseLabels(string labels)
      {
         Dictionary<int, string> labelsByCode = new Dictionary<int, string>();
         foreach (string entry in (labels ?? string.Empty).Split('|',
                     StringSplitOptions.RemoveEmptyEntries))
         {
            string[] codeAndLabel = entry.Split(':', 2);
            labelsByCode[int.Parse(codeAndLabel[0], CultureInfo.InvariantCulture)] =
               codeAndLabel[1];
         }
         return labelsByCode;
      }
   }

   public interface IEnumDerivedType
   {
   }

   public class StringType : DataType
   {
      public StringType()
         : base(null)
      {
      }
   }
}

namespace ParametersManager.Descriptors.DataTypes.Enums
{
   public abstract class AbstractEnumType : DataType, IEnumDerivedType
   {
      protected AbstractEnumType(string labels)
         : base(labels)
      {
      }
   }

   /// <summary>
   /// An enumeration: every value is one of the labelled codes.
   /// </summary>
   public class EnumType : AbstractEnumType
   {
      public EnumType(string labels)
         : base(labels)
      {
      }
   }
}

namespace ParametersManager.Descriptors.DataTypes.Mixed
{
   public abstract class AbstractMixedType : DataType
   {
      protected AbstractMixedType(string labels)
         : base(labels)
      {
      }
   }

   /// <summary>
   /// A number of which some values are labelled.
   /// </summary>
   public class MixedType : AbstractMixedType
   {
      public MixedType(string labels)
         : base(labels)
      {
      }
   }
}

namespace ParametersManager.Valorizations.Attributes
{
   public delegate void IAttributeValueChangedHandler(object sender, IAttribute attribute);

   public interface IAttribute
   {
      object Parent { get; }

      DataType DataType { get; }

      AttributeRange Range { get; }

      event IAttributeValueChangedHandler ValueChanged;

      string AsString();

      bool AsBoolean();

      object AsObject();

      string AsDisplayedValue();

      /// <summary>
      /// Stores the value; false when the range refuses it.
      /// </summary>
      bool ChangeFrom(object sender, object value);

      bool ChangeFromString(object sender, string value);

      IAttribute GetProperty(string propertyName);
   }

   public interface IExtendedAttribute : IAttribute
   {
      void UpdateRange(string range);
   }

   public interface IEnumerableAttribute : IExtendedAttribute
   {
   }

   /// <summary>
   /// The values an attribute accepts: "+[min;max]" intervals and "+{A§B}" label lists, either
   /// or both. An empty range accepts everything, and so does a disabled one.
   /// </summary>
   public class AttributeRange
   {
      private readonly List<decimal[]> intervals = new List<decimal[]>();
      private readonly List<string> labels = new List<string>();
      private string text = string.Empty;

      public bool CheckRangeEnabled { get; set; } = true;

      internal void Update(string rangeText)
      {
         text = rangeText;
         intervals.Clear();
         labels.Clear();
         foreach (Match match in Regex.Matches(rangeText, @"\+\[([^;\]]*);([^\]]*)\]"))
         {
            intervals.Add(new decimal[] {
               decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
               decimal.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) });
         }
         foreach (Match match in Regex.Matches(rangeText, @"\+\{([^}]*)\}"))
         {
            labels.AddRange(match.Groups[1].Value.Split('§', StringSplitOptions.RemoveEmptyEntries));
         }
      }

      internal bool Allows(object value, string displayedValue)
      {
         if (!CheckRangeEnabled || text.Length == 0 || labels.Contains(displayedValue))
         {
            return true;
         }
         if (value is string || value is bool || value == null)
         {
            return false;
         }
         decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
         return intervals.Exists(interval => interval[0] <= number && number <= interval[1]);
      }

      public override string ToString()
      {
         return text;
      }
   }

   /// <summary>
   /// A typed value with its range, its boolean properties and a change event raised with the
   /// sender the change came from.
   /// </summary>
   public abstract class BaseAttribute : IExtendedAttribute
   {
      private readonly Type valueType;
      private readonly Dictionary<string, IAttribute> properties =
         new Dictionary<string, IAttribute>();
      private object value;

      protected BaseAttribute(object parent, Type valueType, DataType dataType)
      {
         Parent = parent;
         DataType = dataType;
         this.valueType = valueType;
         value = valueType == typeof(string) ? string.Empty : Activator.CreateInstance(valueType);
      }

      public object Parent { get; private set; }

      public DataType DataType { get; private set; }

      public AttributeRange Range { get; } = new AttributeRange();

      public event IAttributeValueChangedHandler ValueChanged;

      public object AsObject()
      {
         return value;
      }

      public virtual string AsString()
      {
         return Convert.ToString(value, CultureInfo.InvariantCulture);
      }

      public bool AsBoolean()
      {
         return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// The label of a labelled code, else the value itself.
      /// </summary>
      public string AsDisplayedValue()
      {
         return DisplayOf(value);
      }

      public bool ChangeFrom(object sender, object newValue)
      {
         return Change(sender, newValue);
      }

      public bool ChangeFromString(object sender, string newValue)
      {
         return Change(sender, newValue);
      }

      public IAttribute GetProperty(string propertyName)
      {
         IAttribute property;
         properties.TryGetValue(propertyName, out property);
         return property;
      }

      /// <summary>
      /// Gives the attribute a boolean property such as ReadOnly, false at first.
      /// </summary>
      public void AddProperty(string propertyName)
      {
         properties[propertyName] = new BooleanAttribute(this);
      }

      public void UpdateRange(string range)
      {
         Range.Update(range);
      }

      protected virtual object ToValue(object newValue)
      {
         return Convert.ChangeType(newValue, valueType, CultureInfo.InvariantCulture);
      }

      private string DisplayOf(object someValue)
      {
         string label;
         if (DataType != null && DataType.Labels.Count > 0 &&
             DataType.Labels.TryGetValue(Convert.ToInt32(someValue, CultureInfo.InvariantCulture),
                                         out label))
         {
            return label;
         }
         return Convert.ToString(someValue, CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Stores the given value; false, unchanged, when the attribute can't hold it or its range
      /// refuses it.
      /// </summary>
      private bool Change(object sender, object givenValue)
      {
         object newValue;
         try
         {
            newValue = ToValue(givenValue);
         }
         catch (Exception e) when (e is FormatException || e is OverflowException ||
                                   e is InvalidCastException)
         {
            return false;
         }
         if (!Range.Allows(newValue, DisplayOf(newValue)))
         {
            return false;
         }
         if (!Equals(newValue, value))
         {
            value = newValue;
            if (ValueChanged != null)
            {
               ValueChanged(sender, this);
            }
         }
         return true;
      }
   }

   public class StringAttribute : BaseAttribute
   {
      public StringAttribute(object parent)
         : base(parent, typeof(string), new StringType())
      {
      }
   }

   public class BooleanAttribute : BaseAttribute
   {
      public BooleanAttribute(object parent)
         : base(parent, typeof(bool), null)
      {
      }
   }

   public class Int16Attribute : BaseAttribute
   {
      public Int16Attribute(object parent, DataType dataType)
         : base(parent, typeof(short), dataType)
      {
      }
   }

   public class Int32Attribute : BaseAttribute
   {
      public Int32Attribute(object parent, DataType dataType)
         : base(parent, typeof(int), dataType)
      {
      }
   }

   public class UInt16Attribute : BaseAttribute
   {
      public UInt16Attribute(object parent, DataType dataType)
         : base(parent, typeof(ushort), dataType)
      {
      }
   }

   public class UInt32Attribute : BaseAttribute
   {
      public UInt32Attribute(object parent, DataType dataType)
         : base(parent, typeof(uint), dataType)
      {
      }
   }
}

namespace ParametersManager.Valorizations.Attributes.Enum
{
   /// <summary>
   /// An enumeration value: the code is stored, the label is shown, and a label or a code is
   /// read.
   /// </summary>
   public class UInt16EnumAttribute : BaseAttribute, IEnumerableAttribute
   {
      public UInt16EnumAttribute(object parent, AbstractEnumType dataType)
         : base(parent, typeof(ushort), dataType)
      {
      }

      public override string AsString()
      {
         return AsDisplayedValue();
      }

      protected override object ToValue(object newValue)
      {
         foreach (KeyValuePair<int, string> codeAndLabel in DataType.Labels)
         {
            if (codeAndLabel.Value == newValue as string)
            {
               return (ushort)codeAndLabel.Key;
            }
         }
         ushort code = (ushort)base.ToValue(newValue);
         if (!DataType.Labels.ContainsKey(code))
         {
            throw new FormatException("'" + newValue +
                                      "' is not a label or a code of this enumeration");
         }
         return code;
      }
   }
}
