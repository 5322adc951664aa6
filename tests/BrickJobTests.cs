/*
 * Exercises the brick end to end through a Host: each test loads the DeviceParameters model, with
 * factory values or saved model data, then edits values, changes Environment attributes or calls
 * brick methods. It checks the RAM attributes, their properties and ranges, and the notifications
 * the kernel collected. Expected texts follow Ps3Interpreter's scaling: with one decimal a real
 * 500 is shown as "50.0", and "45.0" typed in becomes 450. LoadedHost and a bare new Host leave
 * the topology unapplied; tests that need its effects use Host.Start or call ApplyTopology.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArchitectureLayer.Architecture;
using DD.FM.Architecture;
using Example;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Parameters;
using Xunit;

namespace Tests
{
   /// <summary>
   /// The jobs of the brick, each started the way the example's host starts it.
   /// </summary>
   public class BrickJobTests
   {
      /// <summary>
      /// Saved data for the RAM configuration: HSP at 420 and LSP at 380, which stays within the
      /// limit of 420 that HSP then sets for LSP.
      /// </summary>
      private const string HspSavedAt420 = "<ModelData model=\"DeviceParameters\">" +
         "<Parameter configuration=\"RAM\" id=\"HSP\"><Attribute id=\"Value\" value=\"420\" />" +
         "</Parameter><Parameter configuration=\"RAM\" id=\"LSP\">" +
         "<Attribute id=\"Value\" value=\"380\" /></Parameter></ModelData>";

      /// <summary>
      /// Builds a host around a RecordingBrick, whose Interpreters the tests inspect, and
      /// configures it from the configuration file. It then loads the model by one of three routes:
      /// "files" goes through the host, "buffer" hands the model's text to the brick, and any other
      /// name passes a folder and a file name. A null buffer loads factory values. The topology is
      /// not applied.
      /// </summary>
      private static Host LoadedHost(string loader, string dataBuffer)
      {
         var host = new Host(new RecordingBrick());
         host.Configure(Host.ReadXml(Host.ConfigurationFile));
         switch (loader)
         {
            case "files":
               host.LoadDeviceModel(dataBuffer);
               break;
            case "buffer":
               host.Brick.LoadModelFromResource(
                  File.ReadAllText(ProgramFolder.Resolve(Host.DeviceModelFile)), dataBuffer);
               break;
            default:
               host.Brick.LoadModelFromResource("data", "DeviceModel.xml", dataBuffer);
               break;
         }
         return host;
      }

      /// <summary>
      /// The tests compare enumeration values such as CGTY's and TCC's by label, not by code.
      /// </summary>
      private static string Text(Host host, string mnemo, string attributeId)
      {
         return host.Ram(mnemo, attributeId).AsString();
      }

      private static bool Property(Host host, string mnemo, string attributeId, string property)
      {
         return host.Ram(mnemo, attributeId).GetProperty(property).AsBoolean();
      }

      /// <summary>
      /// Used for configurations other than RAM, such as Conf0 and Faults, and for a parameter's
      /// Persisted flag.
      /// </summary>
      private static IParameter Parameter(Host host, string configuration, string id)
      {
         return host.Brick.GetModel("DeviceParameters").GetConfiguration(configuration)
            .GetParameter(id);
      }

      /// <summary>
      /// Environment attributes are addressed by a path of CFG#, PRM# and ATB# parts joined by '|'.
      /// </summary>
      private static IAttribute Environment(Host host, string path)
      {
         return host.ExtraDataPM.parameterManagerPort.GetAttribute("MDL#Environment|" + path);
      }

      private static IAttribute Persist(Host host)
      {
         return host.ExtraDataPM.parameterManagerPort.GetAttribute(
            "MDL#ExtraDataPM|CFG#ErrorStaus|ATB#Persist");
      }

      [Theory]
      [InlineData("files")]
      [InlineData("buffer")]
      [InlineData("module")]
      public void LoadFresh_OneInterpreterSeedsEveryParameterWithFactorySettings(string loader)
      {
         Host host = LoadedHost(loader, null);

         // Exactly one interpreter is created, and it is initialised with the drive identification
         // in the order of InitializePam's arguments.
         var interpreter = Assert.Single(((RecordingBrick)host.Brick).Interpreters);
         Assert.Equal(new object[] { (ushort)12, (ushort)3, (ushort)7, (ushort)1, (ushort)2,
                                     (ushort)0, (ushort)0, (ushort)4, (ushort)5, "Drive-01" },
                      interpreter.Identification);
         // HSP's 500 at one decimal shows as "50.0", and its maximum of 600 as "60.0". The factory
         // and user factory values start out equal.
         Assert.Equal(new[] { "500", "50.0", "0", "600", "0.0", "60.0", "500", "500", "50.0" },
                      new[] { "Value", "DisplayedValue", "MinValue", "MaxValue",
                              "DisplayedMinValue", "DisplayedMaxValue", "FactoryValue",
                              "UserFactoryValue", "DisplayedFactoryValue" }
                         .Select(id => Text(host, "HSP", id)));
         // LSP's maximum is HSP's current value, so its interval ends at 500.
         Assert.Equal("+[0;500]", host.Ram("LSP", "Value").Range.ToString());
         Assert.Equal("CUS", Text(host, "CGTY", "Value"));
         // An enumeration range lists its labels between braces, separated by '§'.
         Assert.Equal("+{2C§3C}", host.Ram("TCC", "Value").Range.ToString());
         // A mixed range joins an interval and labels; TLS starts at the code labelled NO (0 in
         // the transform test), allowed by its label though outside 1 to 999.
         Assert.Equal("+[1;999]+{NO}", host.Ram("TLS", "Value").Range.ToString());
         Assert.Equal("NO", Text(host, "TLS", "DisplayedValue"));
         // Range checks stay off until the topology is applied.
         Assert.False(host.Ram("HSP", "Value").Range.CheckRangeEnabled);
      }

      [Theory]
      [InlineData("files")]
      [InlineData("buffer")]
      [InlineData("module")]
      public void LoadWithData_SavedValuesGoIntoTheInterpreterAndAreShown(string loader)
      {
         Host host = LoadedHost(loader, HspSavedAt420);

         var interpreter = ((RecordingBrick)host.Brick).Interpreters.Single();
         // The saved values reach the interpreter itself, not only the attributes.
         Assert.Equal(420, interpreter.GetParameterCurrentValue("HSP"));
         Assert.Equal(380, interpreter.GetParameterCurrentValue("LSP"));
         Assert.Equal("42.0", Text(host, "HSP", "DisplayedValue"));
         // LSP's limit now follows HSP's loaded value of 420.
         Assert.Equal("+[0;420]", host.Ram("LSP", "Value").Range.ToString());
         // HSP is flagged as differing from its factory value of 500.
         Assert.True(Property(host, "HSP", "Value", "ModifiedFS"));
      }

      [Fact]
      public void Edit_InterpreterUpdatesDependentsAndHostIsTold()
      {
         Host host = LoadedHost("files", null);
         // Before the topology is applied, an edit succeeds but the data set state does not change
         // to modified.
         Assert.True(host.Edit("LSP", "45.0"));
         Assert.Equal("NO_DATASET_MODIFIED", host.DataSetState.AsString());
         host.SystemDevice.ApplyTopology();

         // 40.0 becomes 400, below LSP's 450, so the interpreter clamps LSP to 400 and lowers its
         // maximum; the assertions below check that LSP's attributes show both.
         Assert.True(host.Edit("HSP", "40.0"));
         // Code 1 of TCC is shown by its label 3C.
         Assert.True(host.Edit("TCC", "1"));

         Assert.Equal(new[] { "400", "40.0", "400", "40.0" },
                      new[] { "Value", "DisplayedValue", "MaxValue", "DisplayedMaxValue" }
                         .Select(id => Text(host, "LSP", id)));
         Assert.Equal("+[0;400]", host.Ram("LSP", "Value").Range.ToString());
         Assert.True(Property(host, "HSP", "Value", "ModifiedFS"));
         Assert.True(Property(host, "HSP", "DisplayedValue", "ModifiedSave"));
         Assert.Equal("3C", Text(host, "TCC", "Value"));
         Assert.Equal("VALID_MODIFIED", host.DataSetState.AsString());
         Assert.Equal(3, host.Kernel.ServicesManager.Notifications
                            .Count(n => n == "OnParameterChanged <OnParameterChanged />"));
      }

      [Fact]
      public void Edit_Refused_ByRangeLeavesValue_ByInterpreterRefreshesDisplayedValue()
      {
         Host host = Host.Start(null);

         // 70.0 scales to 700, above HSP's maximum of 600, so the value stays 500.
         Assert.False(host.Edit("HSP", "70.0"));
         Assert.Equal("500", Text(host, "HSP", "Value"));
         // 9C is neither a label nor a code of TCC, so 2C remains.
         Assert.False(host.Edit("TCC", "9C"));
         Assert.Equal("2C", Text(host, "TCC", "Value"));
         Assert.False(host.Edit("UNS", "-5"));
         Assert.Equal("400", Text(host, "UNS", "Value"));

         // Writes a displayed value that disagrees with the interpreter, so the next assertions
         // can show it being replaced.
         host.Ram("CMD", "DisplayedValue").ChangeFromString(host, "stale");
         // The edit returns true, yet the displayed value ends at 0 and no change notification is
         // sent.
         Assert.True(host.Edit("CMD", "300"));
         Assert.Equal("0", Text(host, "CMD", "DisplayedValue"));
         Assert.Empty(host.Kernel.ServicesManager.Notifications);
      }

      [Fact]
      public void Transform_RealAndDisplayedValues()
      {
         Host host = Host.Start(null);
         var port = host.Port;

         // The expected texts match the interpreter's scaling at one decimal, both ways.
         Assert.Equal("50.0", port.TransformRealValueToDisplayedValue(host.Ram("HSP", "Value"),
                                                                      "500"));
         Assert.Equal("500", port.TransformDisplayedValueToRealValue(host.Ram("HSP", "Value"),
                                                                     "50.0"));
         Assert.Equal("3C", port.TransformRealValueToDisplayedValue(host.Ram("TCC", "Value"),
                                                                    "1"));
         Assert.Equal("0", port.TransformDisplayedValueToRealValue(host.Ram("TLS", "Value"),
                                                                   "NO"));
         // An attribute of Conf0 rather than RAM comes back unchanged from the real-to-displayed
         // conversion.
         IAttribute unknown = Parameter(host, "Conf0", "HSP").GetAttribute("Value");
         Assert.Equal("1234", port.TransformRealValueToDisplayedValue(unknown, "1234"));
         // Text that is neither a label nor a number gives null.
         Assert.Null(port.TransformDisplayedValueToRealValue(host.Ram("HSP", "Value"), "fast"));
      }

      [Fact]
      public void Consistency_OffAcceptsAsGiven_OnFlushesDeferredDependencies()
      {
         Host host = Host.Start(null);
         // LSP is set to 450 while consistency is on.
         Assert.True(host.Edit("LSP", "45.0"));

         // Disabling consistency through the port also turns the attributes' range checks off.
         Assert.True(host.Port.DisableConsistency());
         Assert.False(host.Ram("LSP", "Value").Range.CheckRangeEnabled);
         // HSP goes to 300, under LSP's 450, and UNS takes 50, which was refused earlier as -5.
         // LSP keeps 450 because the interpreter puts dependencies off while consistency is off.
         Assert.True(host.Edit("HSP", "30.0"));
         Assert.True(host.Edit("UNS", "50"));
         Assert.Equal("450", Text(host, "LSP", "Value"));

         // Enabling consistency runs the dependencies: LSP's maximum becomes 300 and its value is
         // clamped from 450 to 300.
         Assert.True(host.Port.EnableConsistency());
         Assert.True(host.Ram("LSP", "Value").Range.CheckRangeEnabled);
         Assert.Equal("300", Text(host, "LSP", "Value"));
         Assert.Equal("30.0", Text(host, "LSP", "DisplayedMaxValue"));
      }

      [Fact]
      public void TopologyApplied_HidesStatusEnablesConsistencySetsSlowChannelsReloadsScope()
      {
         Host host = Host.Start(null);

         // The function manager keeps its states by path; the Status entry of SelectPrintableData
         // is expected to be hidden.
         var functions = (FunctionManager)host.Drive.functionManager;
         Assert.Equal("true",
                      functions.FunctionStates["SystemFunctions/SelectPrintableData/Status.hidden"]);
         Assert.True(host.Ram("HSP", "Value").Range.CheckRangeEnabled);
         // Each slow channel names the drive and one RAM parameter, in the order FRH, RFR, LCR,
         // ULN.
         var channels = host.ExtraDataPM.GetModel("ExtraDataPM").GetConfiguration("SlowChannels")
            .GetParameters();
         Assert.All(channels, channel =>
            Assert.Equal("DEV#Drive", channel.GetAttribute("ParameterDeviceName").AsString()));
         Assert.Equal(new[] { "FRH", "RFR", "LCR", "ULN" }.Select(
                         mnemo => "MDL#DeviceParameters|CFG#RAM|PRM#" + mnemo),
                      channels.Select(channel => channel.GetAttribute("ParameterPath").AsString()));
         Assert.Equal(1, host.Scope.ReloadCount);
      }

      [Fact]
      public void ReadOnly_FollowsMotorRunningAndForcedLocalWhileOnline()
      {
         Host host = Host.Start(null);
         var seen = new List<string>();
         // Changes of the UI lock, the status bar label and the progress bar's rolling mode all go
         // into one list, in the order their events arrive.
         foreach (IAttribute watched in new[] {
                     Parameter(host, "UIManagement", "LockUI").GetAttribute("Value"),
                     Environment(host, "CFG#DTMStatusBar|PRM#CurrentOperation_Area|ATB#label.Text"),
                     Environment(host, "CFG#DTMStatusBar|PRM#ProgressAction_Area" +
                                       "|ATB#progressBar.UseRollingMode") })
         {
            watched.ValueChanged += (sender, attribute) => seen.Add(attribute.AsString());
         }
         // The read-only rules are checked while online, so the connexion status is set first.
         Environment(host, "CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value")
            .ChangeFromString(host, "ONLINE");

         Environment(host, "CFG#DeviceStates|PRM#MotorRunning|ATB#value").ChangeFrom(host, true);

         // The expected order has the label set and later cleared to an empty text, and the lock
         // and the rolling mode raised to True and then lowered to False.
         Assert.Equal(new[] { "Updating the parameters locked while the motor runs...", "True",
                              "True", "False", "", "False" }, seen);
         // With the motor running, UNS is read-only in both its value and its displayed value,
         // while HSP stays writable.
         Assert.True(Property(host, "UNS", "Value", "ReadOnly"));
         Assert.True(Property(host, "UNS", "DisplayedValue", "ReadOnly"));
         Assert.False(Property(host, "HSP", "Value", "ReadOnly"));

         // Forcing local mode makes HSP read-only as well.
         Environment(host, "CFG#DeviceStates|PRM#LocalModeForced|ATB#value").ChangeFrom(host, true);
         Assert.True(Property(host, "HSP", "DisplayedValue", "ReadOnly"));

         // Going offline and asking the port to recompute clears the read-only flags again.
         Environment(host, "CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value")
            .ChangeFromString(host, "OFFLINE");
         host.Port.UpdateReadOnlyPropertyOfParameters();
         Assert.False(Property(host, "UNS", "Value", "ReadOnly"));
         Assert.False(Property(host, "HSP", "Value", "ReadOnly"));

         // This second host's Environment lacks LocalModeForced, removed before Configure and
         // loading; the motor rule still makes UNS read-only.
         var withoutForcedLocal = new Host();
         ((Configuration)withoutForcedLocal.ExtraDataPM.GetModel("Environment")
            .GetConfiguration("DeviceStates")).Parameters.Remove("LocalModeForced");
         withoutForcedLocal.Configure(Host.ReadXml(Host.ConfigurationFile));
         withoutForcedLocal.LoadDeviceModel(null);
         Environment(withoutForcedLocal, "CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value")
            .ChangeFromString(withoutForcedLocal, "ONLINE");
         Environment(withoutForcedLocal, "CFG#DeviceStates|PRM#MotorRunning|ATB#value")
            .ChangeFrom(withoutForcedLocal, true);
         Assert.True(Property(withoutForcedLocal, "UNS", "Value", "ReadOnly"));
      }

      [Fact]
      public void UpdateGatingOnStatus_OnlyGatingOffParameterFollowsGatingState()
      {
         Host host = Host.Start(null);
         Environment(host, "CFG#ApplicativeStates|PRM#ConnexionStatus|ATB#value")
            .ChangeFromString(host, "ONLINE");
         Environment(host, "CFG#DeviceStates|PRM#CurrentInjection|ATB#value")
            .ChangeFrom(host, true);
         // ReadOnly is cleared by hand, so the assertion shows UpdateGatingOnStatus setting it
         // again.
         host.Ram("UNS", "Value").GetProperty("ReadOnly").ChangeFrom(host, false);

         // During an injection while online, the gating update makes UNS read-only and leaves HSP
         // writable.
         host.Brick.UpdateGatingOnStatus(Parameter(host, "RAM", "UNS"));
         host.Brick.UpdateGatingOnStatus(Parameter(host, "RAM", "HSP"));

         Assert.True(Property(host, "UNS", "Value", "ReadOnly"));
         Assert.False(Property(host, "HSP", "Value", "ReadOnly"));
      }

      [Fact]
      public void Save_ClearsModifiedSaveLeavesOutUnpersistedAndReloadsToSameValues()
      {
         Host host = Host.Start(null);
         Assert.True(host.Edit("HSP", "40.0"));
         Assert.True(host.Edit("TCC", "3C"));
         // A ModifiedSave flag outside RAM is set by hand, to show that saving clears it in every
         // configuration.
         IParameter conf0Hsp = Parameter(host, "Conf0", "HSP");
         conf0Hsp.GetAttribute("Value").GetProperty("ModifiedSave").ChangeFrom(host, true);
         // UNS is marked as not persisted, so it must be left out of the saved data.
         Parameter(host, "RAM", "UNS").Persisted = false;

         string data = host.Brick.SaveModelDatas("DeviceParameters");

         Assert.False(Property(host, "HSP", "Value", "ModifiedSave"));
         Assert.False(Property(host, "HSP", "DisplayedValue", "ModifiedSave"));
         Assert.False(conf0Hsp.GetAttribute("Value").GetProperty("ModifiedSave").AsBoolean());
         Assert.DoesNotContain("id=\"UNS\"", data);
         // A new host started from the saved data gets the edited values back.
         Host reloaded = Host.Start(data);
         Assert.Equal("40.0", Text(reloaded, "HSP", "DisplayedValue"));
         Assert.Equal("3C", Text(reloaded, "TCC", "Value"));
      }

      [Fact]
      public void LoadData_AppliesValuesAndRestoresPersistenceForcedOffInStandardMode()
      {
         var host = new Host();
         // Standard mode is set on the topology before the host is configured.
         host.SystemPM.parameterManagerPort.GetAttribute("MDL#Topology|CFG#System_New" +
            "|CFG#Drive_New|PRM#Drive_Identification|ATB#Drive_IsStandardMode")
            .ChangeFromString(host, "YES");
         host.Configure(Host.ReadXml(Host.ConfigurationFile));
         host.LoadDeviceModel(null);
         host.SystemDevice.ApplyTopology();
         // In standard mode the persist checkbox is shown, Persist starts off, and error
         // parameters such as HMIS are not persisted.
         Assert.True(Environment(host, "CFG#States|CFG#ApplicativeStates|ATB#ShowPersistCheckbox")
                        .AsBoolean());
         Assert.False(Persist(host).AsBoolean());
         Assert.False(Parameter(host, "RAM", "HMIS").Persisted);

         // Loading data turns Persist back on and restores persistence for HMIS and the faults,
         // without requesting a save.
         host.Brick.LoadData(HspSavedAt420);

         Assert.Equal("42.0", Text(host, "HSP", "DisplayedValue"));
         Assert.True(Persist(host).AsBoolean());
         Assert.True(Parameter(host, "RAM", "HMIS").Persisted);
         Assert.True(Parameter(host, "Faults", "FLT2").Persisted);
         Assert.DoesNotContain(host.Kernel.ServicesManager.Notifications,
                               n => n.StartsWith("SaveRequest"));
      }

      [Fact]
      public void PersistOption_UpdatesErrorParametersAndRequestsSave()
      {
         Host host = Host.Start(null);
         Assert.False(Environment(host, "CFG#States|CFG#ApplicativeStates|ATB#ShowPersistCheckbox")
                         .AsBoolean());
         Assert.True(Parameter(host, "RAM", "DF6").Persisted);

         // Switching Persist off makes the error parameters of RAM and Faults unpersisted and
         // leaves others such as HSP persisted. An immediate save request must be the last
         // notification.
         Persist(host).ChangeFrom(host, false);

         Assert.All(new[] { "HMIS", "LFT", "ETA", "PS30", "DF1", "DF2", "DF3", "DF4", "DF5",
                            "DF6" }, mnemo => Assert.False(Parameter(host, "RAM", mnemo).Persisted));
         Assert.False(Parameter(host, "Faults", "FLT1").Persisted);
         Assert.False(Parameter(host, "Faults", "FLT2").Persisted);
         Assert.True(Parameter(host, "RAM", "HSP").Persisted);
         Assert.Equal("SaveRequest <SaveRequest saveNow=\"True\" />",
                      host.Kernel.ServicesManager.Notifications.Last());
      }

      [Fact]
      public void ResetToFactorySettings_ShowsFactoryValuesAgain()
      {
         Host host = Host.Start(null);
         Assert.True(host.Edit("HSP", "40.0"));
         Assert.True(host.Edit("TCC", "3C"));

         // After the reset, values are back at their factory settings and HSP is no longer flagged
         // as modified from them.
         host.Brick.ResetToFactorySettings();

         Assert.Equal("50.0", Text(host, "HSP", "DisplayedValue"));
         Assert.Equal("2C", Text(host, "TCC", "DisplayedValue"));
         Assert.False(Property(host, "HSP", "Value", "ModifiedFS"));
      }

      [Fact]
      public void UserFactoryValue_DisplayedAsDefaultWhenCus_AsItselfWhenOem()
      {
         Host host = Host.Start(null);

         // While CGTY is CUS, the displayed factory value stays HSP's 500, whatever the user
         // factory value is.
         host.Ram("HSP", "UserFactoryValue").ChangeFrom(host, 420);
         Assert.Equal("50.0", Text(host, "HSP", "DisplayedFactoryValue"));

         // With OEM the user factory value is shown. 430 differs from the 420 already stored, so
         // ValueChanged is raised again; an equal value would raise nothing.
         Assert.True(host.Edit("CGTY", "OEM"));
         host.Ram("HSP", "UserFactoryValue").ChangeFrom(host, 430);
         Assert.Equal("43.0", Text(host, "HSP", "DisplayedFactoryValue"));
      }

      [Fact]
      public void FaultValue_DisplayedWithItsUnitDecimals()
      {
         Host host = Host.Start(null);

         // A fault value of 1234 with two decimals shows as 12.34.
         Parameter(host, "Faults", "FLT1").GetAttribute("Value").ChangeFrom(host, 1234);

         Assert.Equal("12.34",
                      Parameter(host, "Faults", "FLT1").GetAttribute("DisplayedValue").AsString());
      }

      [Fact]
      public void EnumLookups_CodesAndLabels_UnknownLabelIsMinusOne()
      {
         Host host = Host.Start(null);
         IParameter tcc = Parameter(host, "RAM", "TCC");

         // TCC's codes map to its labels, and a label the enumeration lacks gives -1.
         Assert.Equal(new Dictionary<int, string> { { 0, "2C" }, { 1, "3C" } },
                      host.Brick.GetPossibleEnumValues(tcc));
         Assert.Equal(1, host.Brick.GetNumericValueForEnumCode("3C", tcc));
         Assert.Equal(-1, host.Brick.GetNumericValueForEnumCode("4C", tcc));
      }

      [Fact]
      public void Release_FinalisesEveryInterpreter()
      {
         Host host = LoadedHost("files", null);

         // Release finalises the interpreter, which clears its description file path.
         host.Brick.Release();

         Assert.Null(Assert.Single(((RecordingBrick)host.Brick).Interpreters).PamFilePath);
      }
   }
}
