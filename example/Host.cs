using System.Xml;
using ArchitectureLayer.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using Ps3ParametersManager;
using ScopeGUI;

namespace Example
{
   /// <summary>
   /// Does the host's part, with the framework's stand-ins: the kernel, the system device with
   /// its two parameters managers, the drive's device brick, a scope, and the PS3 parameters
   /// manager brick, each registered under its full id.
   /// </summary>
   public class Host
   {
      public const string SystemDevicePMFullId =
         "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ParameterModel";
      public const string SystemExtraDataPMFullId =
         "ATV12#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";
      public const string SystemDeviceFullId =
         "ATV12#SystemDeviceModule#SystemDeviceModule.DD.SystemDevice";
      public const string BrickFullId = "ATV12#DEV#Drive#DeviceModule.CD.ParameterModel";
      public const string ConfigurationFile = @"data\Ps3PmConfig.xml";
      public const string DeviceModelFile = @"data\DeviceModel.xml";

      public readonly Kernel Kernel = new Kernel();
      public readonly ParametersManagerBrick SystemPM;
      public readonly ParametersManagerBrick ExtraDataPM;
      public readonly SystemDeviceBrick SystemDevice = new SystemDeviceBrick();
      public readonly DeviceBrick Drive = new DeviceBrick();
      public readonly ScopeGUIBrick Scope = new ScopeGUIBrick();
      public readonly Ps3ParametersManagerBrick Brick;

      /// <summary>
      /// Creates and registers the bricks; the PS3 brick is still to be configured and loaded.
      /// </summary>
      public Host(Ps3ParametersManagerBrick brick = null)
      {
         SystemPM = CreateSystemBrick(SystemDevicePMFullId, @"data\Topology.xml");
         ExtraDataPM = CreateSystemBrick(SystemExtraDataPMFullId, @"data\ExtraData.xml");
         SystemDevice.ParametersManager = SystemPM.parameterManagerPort;
         SystemDevice.ExtraDataParametersManager = ExtraDataPM.parameterManagerPort;
         Kernel.ElementsProvider.Register(SystemDeviceFullId, SystemDevice);
         Kernel.ElementsProvider.Register(Ps3ParametersManagerBrick.Nano3DeviceBrickId, Drive);
         Kernel.ElementsProvider.Register("ATV12#Scope#ScopeGUI.Scope", Scope);
         Brick = brick ?? new Ps3ParametersManagerBrick();
         Kernel.ElementsProvider.Register(BrickFullId, Brick);
      }

      public IPs3ParametersManagerPort Port
      {
         get { return (IPs3ParametersManagerPort)Brick.parameterManagerPort; }
      }

      /// <summary>
      /// The host's whole start: configuration, device model (with saved data when given) and
      /// topology applied.
      /// </summary>
      public static Host Start(string dataBuffer)
      {
         Host host = new Host();
         host.Configure(ReadXml(ConfigurationFile));
         host.LoadDeviceModel(dataBuffer);
         host.SystemDevice.ApplyTopology();
         return host;
      }

      public static XmlDocument ReadXml(string path)
      {
         XmlDocument document = new XmlDocument();
         document.Load(ProgramFolder.Resolve(path));
         return document;
      }

      public void Configure(XmlDocument configuration)
      {
         Brick.LoadConfiguration(configuration);
         Drive.ParametersManager = Brick.parameterManagerPort;
      }

      public void LoadDeviceModel(string dataBuffer)
      {
         Brick.LoadModelsFromFiles(new[] { DeviceModelFile },
                                   dataBuffer == null ? null : new[] { dataBuffer });
      }

      /// <summary>
      /// An attribute of a RAM parameter, null when there is no such parameter.
      /// </summary>
      public IExtendedAttribute Ram(string mnemo, string attributeId)
      {
         IParameter parameter = Brick.GetModel("DeviceParameters").GetConfiguration("RAM")
            .GetParameter(mnemo);
         return parameter == null ? null : parameter.GetAttribute(attributeId);
      }

      public IAttribute DataSetState
      {
         get
         {
            return ExtraDataPM.parameterManagerPort.GetAttribute("MDL#Environment|CFG#States" +
               "|CFG#ApplicativeStates|PRM#DeviceConfigurationStatus|ATB#DataSetState.Value");
         }
      }

      /// <summary>
      /// Changes a RAM parameter as the UI does: the displayed text is turned into a real value
      /// by the port, and that goes into the Value attribute. False when it is refused.
      /// </summary>
      public bool Edit(string mnemo, string displayedText)
      {
         IAttribute value = Ram(mnemo, "Value");
         string realValue = Port.TransformDisplayedValueToRealValue(value, displayedText);
         return realValue != null && value.ChangeFromString(this, realValue);
      }

      private ParametersManagerBrick CreateSystemBrick(string fullId, string modelFile)
      {
         ParametersManagerBrick brick = new ParametersManagerBrick();
         Kernel.ElementsProvider.Register(fullId, brick);
         brick.LoadConfiguration(new XmlDocument());
         brick.LoadModelsFromFiles(new[] { modelFile }, null);
         return brick;
      }
   }
}
