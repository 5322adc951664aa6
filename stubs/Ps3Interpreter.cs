// Stand-in for the drive's PS3 parameter library, a native DLL in the real tool. It reads a small
// XML description of the drive's parameters instead (see the README): per mnemo its type,
// limits, factory value, decimals, labelled codes and the parameter whose value is its maximum.
// It keeps the values consistent with those rules, records what changed, and turns values into
// displayed text and back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using ArchitectureLayer.Architecture;
using ParametersManager.Descriptors.DataTypes;

namespace Ps3Interpreter
{
   /// <summary>
   /// A parameter of the library: its description and its current value.
   /// </summary>
   public class Parameter
   {
      public enum enumType
      {
         Simple,
         Enumerate,
         Mixed,
         Register,
         Communication,
         Unknown
      }

      internal enumType Type;
      internal int Min;
      internal int Max;
      internal int Default;
      internal int Decimals;
      internal int Value;
      internal string MaxFrom;
      internal Dictionary<int, string> Labels;

      /// <summary>
      /// An enumeration takes only its codes; a mixed parameter its codes or its interval.
      /// </summary>
      internal bool Allows(int value)
      {
         bool inInterval = Min <= value && value <= Max;
         switch (Type)
         {
            case enumType.Enumerate:
               return Labels.ContainsKey(value);
            case enumType.Mixed:
               return Labels.ContainsKey(value) || inInterval;
            default:
               return inInterval;
         }
      }

      internal string Display(int value)
      {
         string label;
         if (Labels.TryGetValue(value, out label))
         {
            return label;
         }
         return (value / Scale()).ToString("F" + Decimals, CultureInfo.InvariantCulture);
      }

      internal decimal Scale()
      {
         decimal scale = 1;
         for (int i = 0; i < Decimals; i++)
         {
            scale *= 10;
         }
         return scale;
      }
   }

   public interface IPs3Interpreter
   {
      bool InitializePam(string pamFilePath, ushort ncv, ushort vcal, ushort spn, ushort sfe1,
                         ushort sfe2, ushort sfe3, ushort sfe4, ushort pwvu, ushort c1ct,
                         string productName);

      void FinalizePam();

      void SetMonitoredParameters(List<string> monitoredParameters);

      Parameter.enumType getParameterType(string mnemo);

      int GetParameterCurrentValue(string mnemo);

      bool SetParameterCurrentValue(string mnemo, int value);

      List<string> GetParametersThatHaveBeenModified();

      bool DisableConsistency();

      bool EnableConsistency();

      int GetNumericalParameterMinValue(string mnemo);

      int GetNumericalParameterMaxValue(string mnemo);

      int GetParameterDefaultValue(string mnemo);

      Dictionary<int, string> GetParameterPossibleValues(string mnemo);

      void ResetToFactorySettings();

      string GetParameterDisplayedCurrentValue(string mnemo);

      string GetParameterDisplayedMinValue(string mnemo);

      string GetParameterDisplayedMaxValue(string mnemo);

      string GetParameterDisplayedValue(string mnemo, int value);

      string GetParameterDisplayedDefaultValue(string mnemo);

      string TransformRealValueToDisplayedValue(string mnemo, int value);

      int TransformDisplayedValueToRealValue(string mnemo, string displayedValue);
   }

   public class Ps3Interpreter : IPs3Interpreter
   {
      private readonly OrderedDictionary<string, Parameter> parameters =
         new OrderedDictionary<string, Parameter>();
      private readonly List<string> modifiedParameters = new List<string>();
      private List<string> monitoredParameters = new List<string>();
      private bool consistency = true;

      /// <summary>
      /// The real library reports to the kernel; this replacement has nothing to report.
      /// </summary>
      public Ps3Interpreter(IKernel kernel)
      {
      }

      /// <summary>
      /// The description file the library was initialised with; null when it is not.
      /// </summary>
      public string PamFilePath { get; private set; }

      /// <summary>
      /// The drive identification values the library was initialised with, in their order.
      /// </summary>
      public object[] Identification { get; private set; }

      /// <summary>
      /// Loads the description; false for a null path, a missing file or a file that is not a
      /// parameter description.
      /// </summary>
      public bool InitializePam(string pamFilePath, ushort ncv, ushort vcal, ushort spn,
                                ushort sfe1, ushort sfe2, ushort sfe3, ushort sfe4, ushort pwvu,
                                ushort c1ct, string productName)
      {
         if (pamFilePath == null)
         {
            return false;
         }
         try
         {
            XmlDocument description = new XmlDocument();
            description.Load(ProgramFolder.Resolve(pamFilePath));
            if (description.DocumentElement.Name != "Ps3Parameters")
            {
               return false;
            }
            foreach (XmlElement element in description.DocumentElement.SelectNodes("Parameter"))
            {
               Parameter parameter = new Parameter();
               parameter.Type = Enum.Parse<Parameter.enumType>(element.GetAttribute("type"));
               parameter.Min = ReadNumber(element, "min", 0);
               parameter.Max = ReadNumber(element, "max", ushort.MaxValue);
               parameter.Default = ReadNumber(element, "default", 0);
               parameter.Decimals = ReadNumber(element, "decimals", 0);
               parameter.MaxFrom = element.GetAttribute("maxFrom");
               parameter.Labels = DataType.ParseLabels(element.GetAttribute("labels"));
               parameter.Value = parameter.Default;
               parameters.Add(element.GetAttribute("mnemo"), parameter);
            }
         }
         catch (Exception)
         {
            parameters.Clear();
            return false;
         }
         PamFilePath = pamFilePath;
         Identification = new object[] { ncv, vcal, spn, sfe1, sfe2, sfe3, sfe4, pwvu, c1ct,
                                         productName };
         consistency = true;
         ApplyDependencies();
         modifiedParameters.Clear();
         return true;
      }

      public void FinalizePam()
      {
         parameters.Clear();
         modifiedParameters.Clear();
         PamFilePath = null;
      }

      /// <summary>
      /// Monitored parameters are read-outs: a new value of theirs is not recorded as a
      /// modification.
      /// </summary>
      public void SetMonitoredParameters(List<string> monitoredParameters)
      {
         this.monitoredParameters = new List<string>(monitoredParameters);
      }

      public Parameter.enumType getParameterType(string mnemo)
      {
         Parameter parameter;
         return parameters.TryGetValue(mnemo, out parameter) ? parameter.Type :
            Parameter.enumType.Unknown;
      }

      public int GetParameterCurrentValue(string mnemo)
      {
         return parameters[mnemo].Value;
      }

      /// <summary>
      /// With consistency on, a value the parameter does not allow is refused, and an accepted
      /// one is applied to the parameters that depend on it.
      /// </summary>
      public bool SetParameterCurrentValue(string mnemo, int value)
      {
         Parameter parameter;
         if (!parameters.TryGetValue(mnemo, out parameter) ||
             (consistency && !parameter.Allows(value)))
         {
            return false;
         }
         if (parameter.Value != value)
         {
            parameter.Value = value;
            if (!monitoredParameters.Contains(mnemo))
            {
               RecordModification(mnemo);
            }
         }
         if (consistency)
         {
            ApplyDependencies();
         }
         return true;
      }

      /// <summary>
      /// Every mnemo whose value or limits changed since the last call.
      /// </summary>
      public List<string> GetParametersThatHaveBeenModified()
      {
         List<string> modified = new List<string>(modifiedParameters);
         modifiedParameters.Clear();
         return modified;
      }

      /// <summary>
      /// Values are then accepted as given, and the dependencies wait for EnableConsistency.
      /// </summary>
      public bool DisableConsistency()
      {
         consistency = false;
         return true;
      }

      public bool EnableConsistency()
      {
         consistency = true;
         ApplyDependencies();
         return true;
      }

      public int GetNumericalParameterMinValue(string mnemo)
      {
         return parameters[mnemo].Min;
      }

      public int GetNumericalParameterMaxValue(string mnemo)
      {
         return parameters[mnemo].Max;
      }

      public int GetParameterDefaultValue(string mnemo)
      {
         return parameters[mnemo].Default;
      }

      public Dictionary<int, string> GetParameterPossibleValues(string mnemo)
      {
         Parameter parameter;
         return parameters.TryGetValue(mnemo, out parameter) ?
            new Dictionary<int, string>(parameter.Labels) : new Dictionary<int, string>();
      }

      public void ResetToFactorySettings()
      {
         foreach (KeyValuePair<string, Parameter> parameter in parameters)
         {
            parameter.Value.Value = parameter.Value.Default;
            RecordModification(parameter.Key);
         }
         if (consistency)
         {
            ApplyDependencies();
         }
      }

      public string GetParameterDisplayedCurrentValue(string mnemo)
      {
         return parameters[mnemo].Display(parameters[mnemo].Value);
      }

      public string GetParameterDisplayedMinValue(string mnemo)
      {
         return parameters[mnemo].Display(parameters[mnemo].Min);
      }

      public string GetParameterDisplayedMaxValue(string mnemo)
      {
         return parameters[mnemo].Display(parameters[mnemo].Max);
      }

      public string GetParameterDisplayedValue(string mnemo, int value)
      {
         return parameters[mnemo].Display(value);
      }

      public string GetParameterDisplayedDefaultValue(string mnemo)
      {
         return parameters[mnemo].Display(parameters[mnemo].Default);
      }

      public string TransformRealValueToDisplayedValue(string mnemo, int value)
      {
         return parameters[mnemo].Display(value);
      }

      /// <summary>
      /// Reads a label, or a number scaled by the decimals; throws on any other text.
      /// </summary>
      public int TransformDisplayedValueToRealValue(string mnemo, string displayedValue)
      {
         Parameter parameter = parameters[mnemo];
         foreach (KeyValuePair<int, string> label in parameter.Labels)
         {
            if (label.Value == displayedValue)
            {
               return label.Key;
            }
         }
         return decimal.ToInt32(Math.Round(decimal.Parse(displayedValue, NumberStyles.Number,
            CultureInfo.InvariantCulture) * parameter.Scale()));
      }

      private static int ReadNumber(XmlElement element, string name, int absentValue)
      {
         return element.HasAttribute(name) ?
            int.Parse(element.GetAttribute(name), CultureInfo.InvariantCulture) : absentValue;
      }

      private void RecordModification(string mnemo)
      {
         if (!modifiedParameters.Contains(mnemo))
         {
            modifiedParameters.Add(mnemo);
         }
      }

      /// <summary>
      /// A parameter's maximum is the value of the parameter it names in maxFrom, and its value
      /// is clamped to it; a clamp is passed on to what depends on that parameter in turn.
      /// </summary>
      private void ApplyDependencies()
      {
         bool clamped = true;
         while (clamped)
         {
            clamped = false;
            foreach (KeyValuePair<string, Parameter> dependent in parameters)
            {
               Parameter master;
               Parameter parameter = dependent.Value;
               if (!parameters.TryGetValue(parameter.MaxFrom, out master))
               {
                  continue;
               }
               if (parameter.Max != master.Value)
               {
                  parameter.Max = master.Value;
                  RecordModification(dependent.Key);
               }
               if (parameter.Value > parameter.Max)
               {
                  parameter.Value = parameter.Max;
                  RecordModification(dependent.Key);
                  clamped = true;
               }
            }
         }
      }
   }
}
