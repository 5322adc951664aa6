// Stand-in for the framework's device layer (device and system-device bricks, function manager,
// message boxes) and for the scope screen, written from the brick's calls. The real ones drive
// the tool's windows; these keep the states, messages and reloads they are given, so that the
// host can see them.
using System;
using System.Collections.Generic;
using ArchitectureLayer.Architecture;
using DD.FM;
using DD.FM.Architecture;
using ParametersManager.Architecture;

namespace DD.FM
{
   public enum MsgIco { Error }

   public enum MsgStyle { Modeless }

   public enum MsgBt { Ok }

   /// <summary>
   /// How a message box looks: icon, style, buttons and title.
   /// </summary>
   public class MsgConf
   {
      public MsgConf(MsgIco icon, MsgStyle style, MsgBt buttons, string title)
      {
         Icon = icon;
         Title = title;
      }

      public MsgIco Icon { get; private set; }

      public string Title { get; private set; }
   }
}

namespace DD.FM.Architecture
{
   public interface IFunctionsProvider
   {
      void ChangeFunctionState(string group, string function, string property, string value);

      void DisplayMessageDialogBox(MsgConf configuration, List<string> messages);
   }

   /// <summary>
   /// Keeps the state of each function property and every message shown.
   /// </summary>
   public class FunctionManager : IFunctionsProvider
   {
      public Dictionary<string, string> FunctionStates { get; } = new Dictionary<string, string>();

      public List<string> Messages { get; } = new List<string>();

      public void ChangeFunctionState(string group, string function, string property,
                                      string value)
      {
         FunctionStates[group + "/" + function + "/" + property] = value;
      }

      public void DisplayMessageDialogBox(MsgConf configuration, List<string> messages)
      {
         Messages.Add(configuration.Icon + " " + configuration.Title + ": " +
                      string.Join(" ", messages));
      }
   }
}

namespace DD.SysDev.Architecture
{
   public interface IDeviceBrick
   {
      IParametersManagerPort ParametersManager { get; }

      IParametersManagerPort ExtraDataParametersManager { get; }
   }

   public interface ISystemDevice
   {
      event Action TopologyApplied;

      bool IsTopologyInitialized { get; }
   }

   /// <summary>
   /// A device: its parameter ports, set by the host, and its function manager.
   /// </summary>
   public class DeviceBrick : IDeviceBrick, IArchitectureElement
   {
      public IFunctionsProvider functionManager = new FunctionManager();

      public IFunctionsProvider FunctionManager
      {
         get { return functionManager; }
      }

      public IParametersManagerPort ParametersManager { get; set; }

      public IParametersManagerPort ExtraDataParametersManager { get; set; }

      public IKernel Kernel { get; set; }
   }

   /// <summary>
   /// The system device: a device brick that also applies the topology.
   /// </summary>
   public class SystemDeviceBrick : DeviceBrick, ISystemDevice
   {
      public event Action TopologyApplied;

      public bool IsTopologyInitialized { get; private set; }

      public void ApplyTopology()
      {
         IsTopologyInitialized = true;
         if (TopologyApplied != null)
         {
            TopologyApplied();
         }
      }
   }
}

namespace ScopeGUI
{
   /// <summary>
   /// The scope screen; it only counts how often it was reloaded.
   /// </summary>
   public class ScopeGUIBrick : IArchitectureElement
   {
      public int ReloadCount { get; private set; }

      public IKernel Kernel { get; set; }

      public void ReloadCompleteScopeHmi()
      {
         ReloadCount++;
      }
   }
}
