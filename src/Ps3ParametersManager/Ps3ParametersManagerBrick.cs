/*
 * Keeps device parameters consistent with PS3 interpreter instances, one per configuration whose
 * NeedGpInstance attribute reads True, and copies each interpreter's limits, ranges, factory
 * values and displayed texts back into parameter attributes. Each model load path runs the base
 * loader, then InitializeMembers to find the system device bricks and status attributes, then
 * Pretreatments to create interpreters, fill the mnemo dictionaries and attach handlers. A change
 * to a registered Value attribute reaches ParameterValueHasChanged, which pushes it into the
 * interpreter under lockObj and rewrites every parameter reported as affected. Motor, injection
 * and forced-local status attributes set the ReadOnly properties of RAM parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using DD.FM;
using DD.FM.Architecture;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Descriptors.DataTypes;
using ParametersManager.Descriptors.DataTypes.Enums;
using ParametersManager.Descriptors.DataTypes.Mixed;
using ParametersManager.Tools;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using ScopeGUI;

namespace Ps3ParametersManager
{
    /// <summary>
    /// Parameters manager brick keeping the device parameters consistent through a PS3 interpreter
    /// </summary>
    public class Ps3ParametersManagerBrick : ParametersManagerBrick
    {
        #region Constants

        //configuration ID
        private const string _DEVICEPM_MODEL_ID = "DeviceParameters";
        //Model attributes names
        private const string _ATTRIBUTE_FACTORYVALUE = "FactoryValue";
        /// <summary>
        /// MaxValue and MinValue receive the interpreter's numerical limits. A parameter has its
        /// Value range rebuilt as "+[min;max]" only when both of these attributes exist.
        /// </summary>
        private const string _ATTRIBUTE_MAXVALUE = "MaxValue";
        private const string _ATTRIBUTE_MINVALUE = "MinValue";
        /// <summary>
        /// The Mnemo attribute gives the key used in the per-configuration dictionaries, so two
        /// parameters of one configuration with the same Mnemo cannot both be registered.
        /// </summary>
        private const string _ATTRIBUTE_MNEMO = "Mnemo";
        /// <summary>
        /// A configuration gets its own interpreter only when this attribute's text is exactly
        /// bool.TrueString, that is "True". Any other text, or no attribute at all, leaves the
        /// configuration without an interpreter.
        /// </summary>
        private const string _ATTRIBUTE_CONFNEEDGPINSTANCE = "NeedGpInstance";
        
        //attributes names
        private const string _ATTRIBUTE_VALUE = "Value";
        /// <summary>
        /// The displayed attributes hold the text form that the interpreter computes from the raw
        /// Value, MinValue, MaxValue and UserFactoryValue, and they are rewritten whenever those
        /// raw values are refreshed.
        /// </summary>
        private const string _ATTRIBUTE_DISPLAYED_VALUE = "DisplayedValue";
        private const string _ATTRIBUTE_DISPLAYED_MINVALUE = "DisplayedMinValue";
        private const string _ATTRIBUTE_DISPLAYED_MAXVALUE = "DisplayedMaxValue";
        private const string _ATTRIBUTE_DISPLAYED_FACTORYVALUE = "DisplayedFactoryValue";
        /// <summary>
        /// This holds the same string as _ATTRIBUTE_FACTORYVALUE. It is used as the copy source
        /// when the user factory value is seeded during pretreatments.
        /// </summary>
        private const string _ATTRIBUTE_FSVALUE = "FactoryValue";
        private const string _ATTRIBUTE_DECIMAL_NB = "DecimalNb";
        /// <summary>
        /// UserFactoryValue is compared as a string with Value to set ModifiedFS. It is filled from
        /// Conf1 or from the interpreter default, depending on CGTY.
        /// </summary>
        private const string _ATTRIBUTE_USERFSVALUE = "UserFactoryValue";
        private const string _ATTRIBUTE_UNITID = "UnitId";
        private const string _ATTRIBUTE_UNITLABEL = "UnitLabel";
        private const string _ATTRIBUTE_SHORTLABEL = "ShortLabel";
        /// <summary>
        /// The MutableValue attribute of a RAM parameter reads "GatingOff" when that parameter must
        /// turn read-only while the motor runs or current is injected on a connected drive.
        /// </summary>
        private const string _ATTRIBUTE_MUTABLE = "MutableValue";
        /// <summary>
        /// ModifiedFS is true while Value differs from UserFactoryValue. ModifiedSave is set to
        /// true on every value refresh and cleared by SaveModelDatas.
        /// </summary>
        private const string _PROPERTY_MODIFIEDFS = "ModifiedFS";
        private const string _PROPERTY_MODIFIEDSAVE = "ModifiedSave";
        /// <summary>
        /// ReadOnly is written with bool.ToString(), so it always receives the text "True" or
        /// "False".
        /// </summary>
        private const string _PROPERTY_READONLY = "ReadOnly";

        //unit parameter config
        private const string _CONF_UNIT_ID = "UNITS";

        //Extended Attribute names
        private const string RangeChangedAttributeName = "RangeChanged";

        //Environment Model and configurations names
        private const string ENVIRONEMENT_MODEL_ID = "Environment";
        /// <summary>
        /// These are the configuration names inside the Environment model of the extra data
        /// parameter manager, which UpdateReadOnlyPropertyOfParameters reads for the connection
        /// status.
        /// </summary>
        private const string DEVICE_STATES_CONFIG = "DeviceStates";
        private const string APPLICATIVE_STATES_CONFIG = "ApplicativeStates";


        //status bar parameter names
        private const string CURRENTOPERATION_LABEL = "MDL#Environment" +
        "|CFG#DTMStatusBar" +
        "|PRM#CurrentOperation_Area" +
        "|ATB#label.Text";
        /// <summary>
        /// Each path has the form MDL#model|CFG#configuration|PRM#parameter|ATB#attribute and is
        /// resolved through the extra data parameter manager port in InitializeMembers.
        /// </summary>
        private const string ROLLING_MODEATTR = "MDL#Environment" +
        "|CFG#DTMStatusBar" +
        "|PRM#ProgressAction_Area" +
        "|ATB#progressBar.UseRollingMode";
        /// <summary>
        /// Changes to the motor running, current injection and forced local attributes all go to
        /// statusAttribute_ValueChanged, which recomputes read-only states.
        /// </summary>
        private const string MOTOR_RUNNING = "MDL#Environment" +
        "|CFG#DeviceStates" +
        "|PRM#MotorRunning" +
        "|ATB#value";
        private const string CURRENT_INJECTION = "MDL#Environment" +
        "|CFG#DeviceStates" +
        "|PRM#CurrentInjection" +
        "|ATB#value";
        private const string FORCED_LOCAL = "MDL#Environment" +
        "|CFG#DeviceStates" +
        "|PRM#LocalModeForced" +
        "|ATB#value";

        //section:nano3DeviceBrick constant----------------------------------------------------------
        //BrickID of the device
        public const string Nano3DeviceBrickId = "ATV12#DEV#Drive#DeviceModule.DD.Device";
        
        //section: systemDevicePMBrick, systemDeviceBrick, sytemDevice constants----------------------
        //FDT path of device extra data parameter manager inside topology
        private const string systemExtraDataPMFullId = "ATV12#SystemDeviceModule" + "#" +
                "SystemDeviceModule.CD.ExtraData.ParameterModel";
        //FDT path of Device parameter manager inside topology
        private const string systemDevicePMFullId = "ATV12#SystemDeviceModule" + "#" +
                "SystemDeviceModule.CD.ParameterModel";
        //System Device Brick Id
        private const string SYSTEM_BRICK_PATH = "ATV12#SystemDeviceModule#" +
            "SystemDeviceModule.DD.SystemDevice";
        //Model Path
        private const string MODEL_PATH = "ATV12#SystemDeviceModule#" +
            "SystemDeviceModule.DD.SystemDevice";

        //section : ps3PamDllPath constant
        //file xml validation constant
        protected const string _PS3_CONFIGURATION_XML_VALIDATION_SCHEMA_NAME =
            @".\data\Schemas\Nano3\Ps3ParametersManager\CD.PS3PM.Config.xsd";
        //name of xml node containing the operation file path
        protected const string _PS3_PAM_DLL_FILE_XML_NODE_NAME = "Ps3PamDll";
        //name of xml attribute containing the operation file path
        protected const string _OPERATIONS_FILE_XML_ATTRIBUTE_NAME = "file";
        
        //section:dataset states constants-----------------------------------------------------------
        //dataset states:NO_DATASET_MODIFIED,VALID_MODIFIED
        private const string NO_DATASET_MODIFIED = "NO_DATASET_MODIFIED";
        /// <summary>
        /// ParameterValueHasChanged writes this value into the dataset state after any change made
        /// outside loading and pretreatments, once the topology is initialized.
        /// </summary>
        private const string VALID_MODIFIED = "VALID_MODIFIED";

        #endregion Constants

        #region Private Member Variables
        //section:status bar updation members--------------------------------------------------------
        /// <summary>
        /// A string attribute for displaying user operations are being carried out for the device 
        /// in the status bar
        /// </summary>
        private StringAttribute currentOperationLabelAttribute;
        /// <summary>
        /// A boolean attribute to have a rolling effect porgress bar of parameter transfer 
        /// operations
        /// on the status bar
        /// </summary>
        private BooleanAttribute rollingAttrib;

        //section:ps3pam dll constants----------------------------------------------------------------
        //     list of parameters ignored in enum range update
        private readonly List<string> ignoredEnumMnemosForRangeUpdate = new List<string>()
            {
                "NAME",
                "CGTY"
            };
        
        //     list of extended identification parameter
        private readonly List<string> extendedIdentficationParameters = new List<string>()
            {
                "NCVI",
                "VCAI",
                "INV",
                "SFR",
                "TFR",
                "HSP",
                "LSP",
                "IPL",
                "CLI",
                "CL2",
                "UNS",
                "FRS",
                "NCR",
                "NSP",
                "COS",
                "NPR",
                "MPC",
                "ITH",
                "SDC1",
                "CTD",
                "HSP2",
                "HSP3",
                "HSP4"
            };

        //list of enumtype attributes whose displayed value is numeric
        private readonly List<string> enumMnemosWithNumericDisplay = new List<string>()
            {
                "TBR",
                "TFO",
                "NPL",
                "LO1S",
                "TAR",
                "USB"
            };

        /// <summary>
        /// Unit parameters keyed by their Id, filled from the UNITS configuration during
        /// pretreatments. A parameter's UnitId value is the lookup key into this dictionary.
        /// </summary>
        private readonly Dictionary<string, IParameter> dicoUnitParameterById =
            new Dictionary<string, IParameter>();
        /// <summary>
        /// This lock serializes interpreter access between value-change handling, enabling or
        /// disabling consistency, and factory resets. The handlers can run on whatever thread
        /// raises the attribute events.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Holds one entry per configuration that owns an interpreter, keyed by configuration Id.
        /// An entry is added only after InitializePam succeeds, so every stored entry has a working
        /// interpreter and two empty-then-filled dictionaries.
        /// </summary>
        private Dictionary<string, struct_GP> dicoGpByConfId =
            new Dictionary<string, struct_GP>();

        //section:systemdevicebrick topology constants------------------------------------------------
        private ParametersManagerBrick systDevicePMBrick;
        /// <summary>
        /// Taken from the system device on first use in Pretreatments and kept for later loads.
        /// </summary>
        private IParametersManagerPort systemExtraDataPMPort;
        /// <summary>
        /// The Value attribute of the RAM CGTY parameter. Its text "OEM" or "CUS" decides where
        /// factory and user factory values come from.
        /// </summary>
        private IAttribute cgtyAttribute;
        /// <summary>
        /// Mnemos of the MonitoringParameterList group, given to each new interpreter. Changing one
        /// of these refreshes only that parameter instead of asking the interpreter for every
        /// modified parameter.
        /// </summary>
        private List<string> monitoredParameters = new List<string>();
        /// <summary>
        /// Collects the GatingOff parameters handled when gating off toggles. The forced-local
        /// update skips them while gating off is active.
        /// </summary>
        private IList<IParameter> mutableParameters = new List<IParameter>();
        private IConfiguration RamConfiguration;

        //section:systemdevicebrick constants
        private IParametersManagerPort systDevicePMPort;
        /// <summary>
        /// The system device brick found in InitializeMembers. IsStandardMode, Pretreatments and
        /// ParameterValueHasChanged dereference it.
        /// </summary>
        private ISystemDevice sytemDevice;
        /// <summary>
        /// Assigned in Pretreatments. OnTopologyApplied uses it, and InstanciateConfigurationGp
        /// uses it to show the invalid library dialog.
        /// </summary>
        private DeviceBrick nano3DeviceBrick;
        
        //section:syystemdevice connection constants--------------------------------------------------
        private bool isStandardMode;
        /// <summary>
        /// This flag is raised around bulk attribute rewrites in Pretreatments and
        /// UpdateParameters, and lowered when they end.
        /// </summary>
        private bool bInhibateAttributeValueChangedEvent = false;
        
        //section:ps3pam dll constants----------------------------------------------------------------
        private string ps3PamDllPath;

        /// <summary>
        /// This is a re-entrancy guard. Writing interpreter results back into attributes raises
        /// nested ValueChanged events on the same thread, and lockObj does not block them because a
        /// Monitor is re-entrant. This flag makes those nested calls skip the interpreter step.
        /// </summary>
        private bool gpAccessInProgressNotifNotAllowed = false;

        //section:dataset state constants
        protected bool gatingOffActivated = false;
        /// <summary>
        /// This is the last computed forced-local state. UpdateReadOnlyPropertyOfParameters
        /// compares it with the new state and rewrites ReadOnly properties only when the two
        /// differ.
        /// </summary>
        protected bool forcedLocalActivated = false;

        /// <summary>
        /// This is true while the base class loads a model. Value-change handling and FDT
        /// notifications are skipped during that time.
        /// </summary>
        private bool bModelIsLoading = false;
        /// <summary>
        /// This is true only inside Pretreatments. It lets UpdateParameter seed factory values, and
        /// it stops dataset state changes and FDT notifications.
        /// </summary>
        private bool isInPretreatmentsMode = false;
        /// <summary>
        /// This is true when the load brought data buffers, so parameter values come from the
        /// loaded data and are pushed into the interpreter instead of being reset to factory
        /// settings.
        /// </summary>
        private bool bAConfIsLoading = false;

        /// <summary>
        /// The DataSetState attribute of the extra data model. It moves to VALID_MODIFIED on user
        /// changes.
        /// </summary>
        private UInt16EnumAttribute dataSetState;

        /// <summary>
        /// This is set only when the drive identification parameter, the dataset state and the
        /// device model were all found. Otherwise InitializeMembers runs its lookups again on the
        /// next load.
        /// </summary>
        private bool bMembersInitialized = false;
        private IParameter driveIdentParam;
        private IModel deviceModel;

        /// <summary>
        /// A single copier reused for each parameter. It must be Reset before its copy list is
        /// rebuilt.
        /// </summary>
        private readonly ParametersManagerElementCopier modelCopier =
            new ParametersManagerElementCopier();

        private IAttribute motorRunStatusAttribute = null;
        private IAttribute forcedLocalAttribute = null;
        private IAttribute currentInjectionStatusAttribute = null;
        /// <summary>
        /// The Persist value read during pretreatments, before standard mode may force it to false.
        /// LoadingData restores it and then clears it.
        /// </summary>
        private bool errorPersistenceStatusDuringPreatments = false;
        private IAttribute persistAttribute;

        /// <summary>
        /// A value type. Copies taken from dicoGpByConfId share the same interpreter and dictionary
        /// references, so changes made to the dictionaries through any copy are seen by all of
        /// them.
        /// </summary>
        public struct struct_GP
        {
            /// <summary>
            /// The interpreter instance that owns the consistency rules of one configuration.
            /// </summary>
            public Ps3Interpreter.IPs3Interpreter ps3Interpreter;
            /// <summary>
            /// Both the Value and the DisplayedValue attribute of a registered parameter map to
            /// that parameter's mnemo here, so every mnemo appears twice among the Values.
            /// </summary>
            public Dictionary<IAttribute, string> dicoParamMnemoByAttValue;
            public Dictionary<string, IParameter> dicoParamByMnemo;
        }

        #endregion Private Member Variables

        #region constructors
        /// <summary>
        /// Default construnctor
        /// </summary>
        public Ps3ParametersManagerBrick()
        {
            // Registers the PS3 configuration schema path in the base class's configSchemas list
            // before any configuration is loaded.
            configSchemas = new List<string>();
            configSchemas.Add(_PS3_CONFIGURATION_XML_VALIDATION_SCHEMA_NAME);
        }
        #endregion constructors

        #region ParametersManagerBrick Load configurations

        /// <summary>
        /// Reimplementation of method from AbstractCommunicationDevice which load configuration 
        /// from a XmlDocument.
        /// </summary>
        /// <param name="configDocument"> Configuration XmlDocument</param>
        protected override void DoLoadConfiguration(XmlDocument configDocument)
        {
            // The base class processes the document first. The library path and the port are then
            // set from the same document.
            base.DoLoadConfiguration(configDocument);

            //get ps3PamDll file path
            XmlNode ps3PamFileNode =
                configDocument.DocumentElement.SelectSingleNode(_PS3_PAM_DLL_FILE_XML_NODE_NAME);
            // If the Ps3PamDll node is missing, ps3PamDllPath keeps its previous value, which is
            // null on a first load. That value is passed unchanged to InitializePam.
            if (ps3PamFileNode != null)
            {
                // If the node exists but has no file attribute, the indexer returns null and
                // reading Value throws NullReferenceException.
                ps3PamDllPath = ps3PamFileNode.Attributes[
                    _OPERATIONS_FILE_XML_ATTRIBUTE_NAME].Value;
            }

            // A new port is created on every configuration load, and this brick is passed for both
            // constructor arguments.
            parameterManagerPort = new Ps3ParametersManagerPort(this, this);
        }

        #endregion ParametersManagerBrick Load configurations
              
        /// <summary>
        /// Query the topology to verify whether the drive is operating in standard mode
        /// </summary>
        private bool IsStandardMode()
        {
            // The current topology wins over the new one. For example, current "no" and new "Yes"
            // gives true, and current "YES" gives true whatever the new value is. With no system
            // device the result is false.
            bool isStandard = false;
            DeviceBrick systemBrick = null;
            string currentIsstandardMode = null;
            string newIsStandardMode = null;

            if (sytemDevice != null)
            {
                systemBrick = (DeviceBrick)sytemDevice;
                IAttribute currentModeAttribute = systemBrick.ParametersManager.
                    GetModel("Topology").
                    GetConfiguration("System_Current").
                    GetSubConfiguration("Drive_Current").
                    GetParameter("Drive_Identification").GetAttribute("Drive_IsStandardMode");
                IAttribute newModeAttribute = systemBrick.ParametersManager.
                    GetModel("Topology").
                    GetConfiguration("System_New").
                    GetSubConfiguration("Drive_New").
                    GetParameter("Drive_Identification").GetAttribute("Drive_IsStandardMode");
                if (currentModeAttribute != null)
                    currentIsstandardMode = currentModeAttribute.AsString();
                if (newModeAttribute != null)
                    newIsStandardMode = newModeAttribute.AsString();
                // The comparison uppercases the text, so "yes", "Yes" and "YES" all match. A null
                // or empty value falls through to the next check.
                if (!String.IsNullOrEmpty(currentIsstandardMode) &&
                    currentIsstandardMode.ToUpper() == "YES")
                {
                    isStandard = true;
                }
                else if (!String.IsNullOrEmpty(newIsStandardMode) &&
                    newIsStandardMode.ToUpper() == "YES")
                {
                    isStandard = true;
                }
                else
                {
                    isStandard = false;
                }
            }
            return isStandard;
        }

        /// <summary>
        /// Initializes the members that are required for implementing specific operations.
        /// </summary>
        public void InitializeMembers()
        {
            // Every load path calls this before Pretreatments. After one complete success the
            // whole block is skipped.
            if (bMembersInitialized == false)
            {
                sytemDevice = (ISystemDevice)base.Kernel.ElementsProvider.
                    GetElement<DeviceBrick>(SYSTEM_BRICK_PATH);

                // Unsubscribing first keeps the handlers below attached once even though this
                // block runs again on a retry.
                sytemDevice.TopologyApplied -= OnTopologyApplied;
                sytemDevice.TopologyApplied += OnTopologyApplied;
                // Both system device parameter manager bricks are looked up by fixed topology
                // paths. The rest of the setup runs only when both are found.
                systDevicePMBrick =
                    base.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                     systemDevicePMFullId);
                ParametersManagerBrick systDeviceExtraDataPMBrick =
                    base.Kernel.ElementsProvider.GetElement<ParametersManagerBrick>(
                    systemExtraDataPMFullId);

                if ((systDevicePMBrick != null) && (systDeviceExtraDataPMBrick != null))
                {
                    systDevicePMPort =
                        ((IDeviceBrick)sytemDevice).ParametersManager;
                    //whether system is in standard mode or in expert mode
                    IModel topologyModel = systDevicePMPort.GetModel("Topology");
                    IAttribute newStandardMode = topologyModel.
                        GetConfiguration("System_New").
                        GetSubConfiguration("Drive_New").
                        GetParameter("Drive_Identification").GetAttribute("Drive_IsStandardMode");
                    // If the Drive_IsStandardMode attribute is missing from System_New,
                    // isStandardMode keeps its previous value.
                    if (newStandardMode != null)
                    {
                        if (newStandardMode.AsString().Equals(
                                "YES",
                                StringComparison.OrdinalIgnoreCase))
                        {
                            isStandardMode = true;
                        }
                        else
                        {
                            isStandardMode = false;
                        }
                    }

                    //section: parameter updation in Parameter Database
                    //getting the drive identification parameter
                    IConfiguration systemCfg =
                        topologyModel.GetConfiguration("System_New");
                    IConfiguration driveCfg =
                        systemCfg.GetSubConfiguration("Drive_New");
                    // Drive_Identification supplies the identification values passed to every
                    // interpreter in RetrieveExtendedValue.
                    driveIdentParam = driveCfg.GetParameter("Drive_Identification");

                    //getting the dataset state attribute
                    dataSetState = (UInt16EnumAttribute)systDeviceExtraDataPMBrick.
                        parameterManagerPort.GetAttribute(
                            "MDL#Environment|CFG#States" +
                            "|CFG#ApplicativeStates|PRM#DeviceConfigurationStatus|ATB#DataSetState" +
                            ".Value");

                    // These casts throw InvalidCastException if a resolved attribute has a
                    // different type. Motor running and current injection are used below without
                    // null checks, so both must exist, while forced local is optional.
                    currentOperationLabelAttribute = (StringAttribute)systDeviceExtraDataPMBrick.
                        parameterManagerPort.GetAttribute(CURRENTOPERATION_LABEL);

                    rollingAttrib = (BooleanAttribute)systDeviceExtraDataPMBrick.
                        parameterManagerPort.GetAttribute(ROLLING_MODEATTR);

                    motorRunStatusAttribute = (BooleanAttribute)systDeviceExtraDataPMBrick.
                        parameterManagerPort.GetAttribute(MOTOR_RUNNING);

                    currentInjectionStatusAttribute = (BooleanAttribute)systDeviceExtraDataPMBrick.
                        parameterManagerPort.GetAttribute(CURRENT_INJECTION);

                    forcedLocalAttribute =
                        (BooleanAttribute)systDeviceExtraDataPMBrick.
                        parameterManagerPort.GetAttribute(FORCED_LOCAL);

                    // Each handler is removed before it is added, so it stays attached once when
                    // this block runs again after a partial failure.
                    motorRunStatusAttribute.ValueChanged -= statusAttribute_ValueChanged;
                    motorRunStatusAttribute.ValueChanged
                        += new IAttributeValueChangedHandler(statusAttribute_ValueChanged);
                    if (forcedLocalAttribute != null)
                    {
                        forcedLocalAttribute.ValueChanged -= statusAttribute_ValueChanged;
                        forcedLocalAttribute.ValueChanged
                            += new IAttributeValueChangedHandler(statusAttribute_ValueChanged);
                    }
                    currentInjectionStatusAttribute.ValueChanged -= statusAttribute_ValueChanged;
                    currentInjectionStatusAttribute.ValueChanged
                        +=new IAttributeValueChangedHandler(statusAttribute_ValueChanged);

                    // The device model is resolved last. Its presence is one of the three
                    // conditions that mark the members as initialized.
                    deviceModel = GetModel(_DEVICEPM_MODEL_ID);

                    // Missing pieces leave bMembersInitialized false, so the next load retries
                    // every lookup, including the event subscriptions above.
                    if ((driveIdentParam != null) && (dataSetState != null)
                        && (deviceModel != null))
                    {
                        bMembersInitialized = true;
                    }
                }
            }
        }

        /// <summary>
        /// method gets called when topology is applied
        /// </summary>
        private void OnTopologyApplied()
        {
            //these function calls are required after APPLY TOPOLOGY
            //this function is used to update the status bar
            nano3DeviceBrick.FunctionManager.ChangeFunctionState(
                "SystemFunctions",
                "SelectPrintableData",
                "Status.hidden",
                "true");

            // EnableConsistency turns interpreters and range checks back on after Pretreatments
            // turned them off. It also pushes every parameter the interpreters report as modified
            // into the model before the slow channels are reset.
            EnableConsistency();
            // nano3DeviceBrick, used just above, is assigned in Pretreatments. Every load path
            // runs Pretreatments right after InitializeMembers subscribes this handler.
            SetDefaultChanelParameters();
        }

        /// <summary>
        /// method gets called when topology is applied,this methodupdates the CD.
        /// ExtraData parameters with the HMI drive register values
        /// </summary>
        public void SetDefaultChanelParameters()
        {
            // Resets the four slow channels to the drive instance and to fixed RAM parameter
            // paths, then reloads the scope display.
            IDeviceBrick systemDeviceBrick =
                base.Kernel.ElementsProvider.GetElement<DeviceBrick>(SYSTEM_BRICK_PATH);

            string instancepath = string.Empty;
            if (systemDeviceBrick != null)
            {
                // This is the instance path written into each slow channel's ParameterDeviceName.
                instancepath = "DEV#Drive";
                IParametersManagerPort extraDataPMPort =
                    systemDeviceBrick.ExtraDataParametersManager;
                if (extraDataPMPort != null)
                {
                    IModel extraDataModel = extraDataPMPort.GetModel("ExtraDataPM");
                    if (extraDataModel != null)
                    {
                        IConfiguration slowChannelCfg =
                            extraDataModel.GetConfiguration("SlowChannels");
                        if (slowChannelCfg != null)
                        {
                            // SlowChannels must hold at least four parameters. The first four
                            // receive the device name here and, below, the RAM parameter paths
                            // FRH, RFR, LCR and ULN in that order.
                            for (int i = 0; i < 4; i++)
                            {
                                IParameter parameter = slowChannelCfg.GetParameters()[i];
                                if (parameter != null)
                                {
                                    parameter.GetAttribute("ParameterDeviceName").ChangeFrom(
                                        this, instancepath);
                                }
                            }

                            slowChannelCfg.GetParameters()[0].GetAttribute("ParameterPath").
                                ChangeFrom(this, "MDL#DeviceParameters" + "|CFG#RAM|PRM#FRH");

                            slowChannelCfg.GetParameters()[1].GetAttribute("ParameterPath").
                                ChangeFrom(this, "MDL#DeviceParameters" + "|CFG#RAM|PRM#RFR");

                            slowChannelCfg.GetParameters()[2].GetAttribute("ParameterPath").
                                ChangeFrom(this, "MDL#DeviceParameters" + "|CFG#RAM|PRM#LCR");

                            slowChannelCfg.GetParameters()[3].GetAttribute("ParameterPath").
                                ChangeFrom(this, "MDL#DeviceParameters" + "|CFG#RAM|PRM#ULN");
                        }
                    }
                }
                //Reload all Plug's Scopes Instances
                IList<ScopeGUIBrick> instances = kernel.ElementsProvider.GetElements<ScopeGUIBrick>();
                // At least one ScopeGUIBrick must exist. Only the first instance returned is asked
                // to reload.
                instances[0].ReloadCompleteScopeHmi();
            }
        }

        /// <summary>
        /// load a list of models from xml
        /// </summary>
        /// <param name="modelFilePathsList">modelFilePathsList List of model files paths</param>
        /// <param name="modelDataBuffersList">models data files contents (String XML)</param>
        public override void LoadModelsFromFiles(IList<string> modelFilePathsList,
                                                 IList<string> modelDataBuffersList)
        {
            // The flag is raised before the base load so that value changes raised while the model
            // is built are not sent to interpreters.
            bModelIsLoading = true;

            //call base class function to load models
            base.LoadModelsFromFiles(modelFilePathsList, modelDataBuffersList);
            bAConfIsLoading = false;
            // Only a non-null, non-empty list of data buffers counts as loading a configuration.
            // This decides whether Pretreatments pushes loaded values into the interpreters or
            // resets them to factory settings.
            if ((modelDataBuffersList != null) && (modelDataBuffersList.Count != 0))
            {
                bAConfIsLoading = true;
            }

            bModelIsLoading = false;

            // The order matters: Pretreatments dereferences sytemDevice and uses deviceModel, and
            // both are found by InitializeMembers.
            InitializeMembers();

            Pretreatments(bAConfIsLoading);

        }

        /// <summary>
        /// Loads the model from resource.
        /// </summary>
        /// <param name="modelBuffer">The model buffer.</param>
        /// <param name="modelDataBuffer">The model data buffer.</param>
        public override void LoadModelFromResource(string modelBuffer, string modelDataBuffer)
        {
            // Unlike the file-based loader, this sets bAConfIsLoading before the base load. Any
            // non-null data buffer counts, an empty string included.
            bModelIsLoading = true;
            bAConfIsLoading = false;
            if (modelDataBuffer != null)
            {
                bAConfIsLoading = true;
            }

            base.LoadModelFromResource(modelBuffer, modelDataBuffer);
            
            bModelIsLoading = false;

            InitializeMembers();

            Pretreatments(bAConfIsLoading);

        }

        /// <summary>
        /// Loads the model from resource.
        /// </summary>
        /// <param name="moduleId">The module id.</param>
        /// <param name="modelBufferFilePath">The model buffer file path.</param>
        /// <param name="modelDataBuffer">The model data buffer.</param>
        public override void LoadModelFromResource(string moduleId, 
                                                   string modelBufferFilePath, 
                                                   string modelDataBuffer)
        {
            // Works like the two-argument overload: the flags are set around the base load, then
            // members are initialized and pretreatments run.
            bModelIsLoading = true;
            bAConfIsLoading = false;
            if (modelDataBuffer != null)
            {
                bAConfIsLoading = true;
            }

            base.LoadModelFromResource(moduleId, modelBufferFilePath, modelDataBuffer);

            bModelIsLoading = false;

            InitializeMembers();

            Pretreatments(bAConfIsLoading);

        }

        /// <summary>
        /// Save the device model data to XML string
        /// </summary>
        /// <param name="modelId">the id of the model to save</param>
        /// <returns>models data files contents (String XML)</returns>
        public override string SaveModelDatas(string modelId)
        {
            // Only the DeviceParameters model has its ModifiedSave properties cleared, on Value
            // and DisplayedValue of every parameter in Conf0, Conf1 and RAM, before the base class
            // serializes it. Each of those three configurations must exist.
            if (modelId == _DEVICEPM_MODEL_ID)
            {
                //reset modified save from all parameters
                foreach (string configId in _DEVICE_CONFIG)
                {
                    //get configuration
                    IConfiguration configuration = deviceModel.GetConfiguration(configId);
                    //get parameters

                    IList<IParameter> parameters = configuration.GetParameters();

                    //foreach parameter
                    foreach (IParameter parameter in parameters)
                    {
                        //reset modifiedsave
                        ResetModifiedSaveProperty(parameter);
                    }
                }
            }

            //call base class function to save model
            return base.SaveModelDatas(modelId);
        }

        /// <summary>
        /// Retrieve the extended identification parameters
        /// </summary>
        private bool RetrieveExtendedValue(out UInt16 ncvValue,
              out UInt16 vcalValue, out UInt16 SPNValue,
              out UInt16 SFE1Value, out UInt16 SFE2Value,
              out UInt16 SFE3Value, out UInt16 SFE4Value, out UInt16 PWVUValue,
              out UInt16 C1CTValue, out string ProductNameValue)
        {
            // Each numeric output starts at 0. A missing attribute leaves its output at 0 without
            // changing the status. Text that UInt16.TryParse rejects also yields 0 and makes the
            // result false; for example, "70000" is above 65535 and gives 0 and false.
            bool returnStatus = true;
            ncvValue = 0;
            vcalValue = 0;
            SPNValue = 0;
            SFE1Value = 0;
            SFE2Value = 0;
            SFE3Value = 0;
            SFE4Value = 0;
            PWVUValue = 0;
            C1CTValue = 0;
            ProductNameValue = "";
            try
            {
                string strValue = null;
                ushort convertedValue;
                //get the ncv value and check its validity
                IAttribute ncvValueAttribute = driveIdentParam.GetAttribute("Drive_NCV");
                if (ncvValueAttribute != null)
                {
                    strValue = ncvValueAttribute.AsString();
                    // The &= keeps the status false from the first failure onward, while the
                    // remaining attributes are still read.
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    ncvValue = convertedValue;
                }
                //get vcal value and check its validity
                IAttribute vcalValueAttribute = driveIdentParam.GetAttribute("Drive_VCAL");
                if (vcalValueAttribute != null)
                {
                    strValue = vcalValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    vcalValue = convertedValue;
                }
                IAttribute spnValueAttribute = driveIdentParam.GetAttribute("Drive_SPN");
                if (spnValueAttribute != null)
                {
                    strValue = spnValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    SPNValue = convertedValue;
                }
                IAttribute sfe1ValueAttribute = driveIdentParam.GetAttribute("Drive_SFE1");
                if (sfe1ValueAttribute != null)
                {
                    strValue = sfe1ValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    SFE1Value = convertedValue;
                }
                IAttribute sfe2ValueAttribute = driveIdentParam.GetAttribute("Drive_SFE2");
                if (sfe2ValueAttribute != null)
                {
                    strValue = sfe2ValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    SFE2Value = convertedValue;
                }
                IAttribute sfe3ValueAttribute = driveIdentParam.GetAttribute("Drive_SFE3");
                if (sfe3ValueAttribute != null)
                {
                    strValue = sfe3ValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    SFE3Value = convertedValue;
                }
                IAttribute sfe4ValueAttribute = driveIdentParam.GetAttribute("Drive_SFE4");
                if (sfe4ValueAttribute != null)
                {
                    strValue = sfe4ValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    SFE4Value = convertedValue;
                }
                IAttribute pwvuValueAttribute = driveIdentParam.GetAttribute("Drive_PWVU");
                if (pwvuValueAttribute != null)
                {
                    strValue = pwvuValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    PWVUValue = convertedValue;
                }
                IAttribute c1ctValueAttribute = driveIdentParam.GetAttribute("Drive_C1CT");
                if (c1ctValueAttribute != null)
                {
                    strValue = c1ctValueAttribute.AsString();
                    returnStatus &= UInt16.TryParse(strValue, out convertedValue);
                    C1CTValue = convertedValue;
                }
                IAttribute productNameAttribute = driveIdentParam.GetAttribute("Drive_ProductName");
                if (productNameAttribute != null)
                {
                    ProductNameValue = productNameAttribute.AsString();
                }
            }
            catch (Exception e)
            {
                // Any exception is rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(e.Message);
            }
            return returnStatus;
        }

        /// <summary>
        /// Instanciate the PS3 interpreter for this device configuration
        /// </summary>
        /// <param name="configuration">
        /// the configuration to instanciate in a ps3 interpreter
        /// </param>
        /// <param name="monitoredParameters">List of monitored parameters </param>
        private bool InstanciateConfigurationGp(IConfiguration configuration,
            List<string> monitoredParameters)
        {
            // The result stays true when the configuration does not ask for an interpreter, so
            // Pretreatments goes on to the next configuration.
            bool initialized = true;
            IExtendedAttribute confNeedGpInstance =
                configuration.GetAttribute(_ATTRIBUTE_CONFNEEDGPINSTANCE);
            // The check compares text with bool.TrueString, so only the exact text "True" creates
            // an interpreter.
            if ((confNeedGpInstance != null) &&
                (confNeedGpInstance.AsString() == bool.TrueString))
            {
                struct_GP gp = new struct_GP();

                //instanciate ps3 bibliotheque
                gp.ps3Interpreter = InstantiatePs3Interpreter();
                
                //define monitored parameters list
                gp.ps3Interpreter.SetMonitoredParameters(monitoredParameters);

                //get ncv and vcal values for conf0 and conf1
                UInt16 ncvValue;
                UInt16 vcalValue;
                UInt16 SPNValue;
                UInt16 SFE1Value;
                UInt16 SFE2Value;
                UInt16 SFE3Value;
                UInt16 SFE4Value;
                UInt16 PWVUValue;
                UInt16 C1CTValue;
                string ProductNameValue;
                // The identification values read from the drive identification parameter are
                // passed with the library path to InitializePam.
                RetrieveExtendedValue(out ncvValue, out vcalValue,out SPNValue,
                    out SFE1Value,out SFE2Value,out SFE3Value,out SFE4Value, out PWVUValue,
                    out C1CTValue,out ProductNameValue);

                //instanciate, define param, then initialize ps3pm
                initialized = gp.ps3Interpreter.InitializePam(ps3PamDllPath, ncvValue, vcalValue,
                SPNValue, SFE1Value, SFE2Value, SFE3Value,
                SFE4Value,PWVUValue,C1CTValue,ProductNameValue);

                // The entry is stored only after a successful initialization. Its dictionaries
                // start empty and are filled by Pretreatments when it registers parameters.
                if (initialized)
                {
                    //initialize_Dictionarys
                    gp.dicoParamMnemoByAttValue = new Dictionary<IAttribute, string>();
                    gp.dicoParamByMnemo = new Dictionary<string, IParameter>();
                    // Dictionary.Add throws on a duplicate Id. Pretreatments calls this only for
                    // configurations not yet in dicoGpByConfId.
                    dicoGpByConfId.Add(configuration.Id, gp);
                }
                else
                {
                    // A failed initialization shows a modeless error dialog when the device brick
                    // is known and then throws InvalidDataException, so the exception, not the
                    // return value, reports the failure.
                    if (nano3DeviceBrick != null)
                    {
                        IFunctionsProvider functionsProvider = nano3DeviceBrick.functionManager;
                        MsgConf infoMsg = new MsgConf(MsgIco.Error, MsgStyle.Modeless, 
                            MsgBt.Ok, "Invalid File");
                        List<string> msg = new List<string>() { "Not a valid Library file, Application will close in unexpected manner" };
                        functionsProvider.DisplayMessageDialogBox(infoMsg, msg);
                    }

                    throw new InvalidDataException("Invalid Library");
                }
            }
            return initialized;
        }
        /// <summary>
        /// Disable Consistency before reading params from systemdevicebrick
        /// or from drive
        /// </summary>
        public bool DisableConsistency()
        {
            // With no interpreters the result is true. The &= compound assignment still calls
            // every interpreter after one has failed, and the result is true only if all succeed.
            bool disabled = true;

            foreach (struct_GP gp in dicoGpByConfId.Values)
            {
                lock (lockObj)
                {
                    disabled &= gp.ps3Interpreter.DisableConsistency();
                }
                foreach (KeyValuePair<string, IParameter> pair in gp.dicoParamByMnemo)
                {
                    IParameter param = pair.Value;
                    IAttribute att = param.GetAttribute(_ATTRIBUTE_VALUE);
                    // Range checking is turned off on the Value attribute of every registered
                    // parameter, so values copied from the drive or the system device are accepted
                    // while consistency is off.
                    if (att != null && att.Range != null)
                    {
                        att.Range.CheckRangeEnabled = false;
                    }
                }
            }

            return disabled;
        }

        /// <summary>
        /// Enable Consistency before writing params to systemdevicebrick
        /// or to drive
        /// </summary>
        public bool EnableConsistency()
        {
            // The result is the AND of all interpreters' EnableConsistency calls. With no
            // interpreters it is true.
            bool enabled = true;


            foreach (struct_GP gp in dicoGpByConfId.Values)
            {
                lock (lockObj)
                {
                    enabled &= gp.ps3Interpreter.EnableConsistency();
                    // The test uses the running result, so after one interpreter fails, later
                    // interpreters are still enabled but their modified parameters are no longer
                    // written back.
                    if (enabled)
                    {
                        List<string> modifiedMnemos =
                            gp.ps3Interpreter.GetParametersThatHaveBeenModified();
                        UpdateParameters(this, modifiedMnemos, gp);
                    }
                }
                // Range checking is turned on again for every registered Value attribute, whether
                // or not its interpreter was enabled.
                foreach (KeyValuePair<string, IParameter> pair in gp.dicoParamByMnemo)
                {
                    IParameter param = pair.Value;
                    IAttribute att = param.GetAttribute(_ATTRIBUTE_VALUE);
                    if (att != null && att.Range != null)
                    {
                        att.Range.CheckRangeEnabled = true;
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        /// Do pretreatments before loading model and after loading device configurations :
        /// - create instances
        /// - fill dictionary
        /// - add event handler on attributes
        /// - initialize values in gp
        /// - update models
        /// - list units parameters
        /// </summary>
        protected virtual void Pretreatments(bool bConfLoading)
        {
            // Stays true while interpreters initialize. Because a failed initialization throws,
            // the loop below stops on an exception rather than on this flag.
            bool initialisation = true;
            nano3DeviceBrick = kernel.ElementsProvider.GetElement<DeviceBrick>(Nano3DeviceBrickId);
            // The extra data port is taken once from the system device, so sytemDevice must
            // already be set by InitializeMembers.
            if (systemExtraDataPMPort == null)
            {
                systemExtraDataPMPort = ((IDeviceBrick)sytemDevice).ExtraDataParametersManager;
            }
            // The device model must contain a RAM configuration with a CGTY parameter.
            // cgtyAttribute is refreshed on every pretreatment.
            IModel deviceMdl = GetModel( _DEVICEPM_MODEL_ID);
            RamConfiguration = deviceMdl.GetConfiguration("RAM");
            cgtyAttribute = RamConfiguration.GetParameter("CGTY").GetAttribute(_ATTRIBUTE_VALUE);
            // While this flag is up, UpdateParameter seeds factory values, and dataset state
            // changes and FDT notifications are suppressed.
            isInPretreatmentsMode = true;
            if (deviceModel != null)
            {
                // Monitored mnemos are collected once per distinct Id and given to every
                // interpreter created below.
                IGroup monitoringGroup = deviceModel.GetGroup("MonitoringParameterList");
                if (monitoringGroup != null)
                {
                    //get monitored parameters
                    foreach (IParameter param in monitoringGroup.GetParameters())
                    {
                        string sMnemo = param.Id;
                        if (!monitoredParameters.Contains(sMnemo))
                        {
                            monitoredParameters.Add(sMnemo);
                        }
                    }
                }

                //For each configuration instance a library instance
                foreach (IConfiguration configuration in deviceModel.GetConfigurations())
                {
                    // Configurations that already have an interpreter reuse it across reloads.
                    // Only new configurations go through InstanciateConfigurationGp.
                    if (!dicoGpByConfId.ContainsKey(configuration.Id))
                    {
                        if (!initialisation)
                            break;
                        initialisation = InstanciateConfigurationGp(configuration, monitoredParameters);
                    }
                    //get all units parameters
                    if (configuration.Id.Equals(_CONF_UNIT_ID))
                    {
                        //For each parameter, we put it in unit dictionary
                        foreach (IParameter param in configuration.GetParameters())
                        {
                            // Unit parameters are added by Id only once, so a reload keeps the
                            // first instance found.
                            if (!dicoUnitParameterById.ContainsKey(param.Id))
                            {
                                dicoUnitParameterById.Add(param.Id, param);
                            }
                        }
                    }
                    else if (configuration.Id.Equals("Faults"))
                    {
                        // Fault parameters that have both Value and UnitId get their displayed
                        // value computed locally from the unit's decimal count, without an
                        // interpreter.
                        foreach (IParameter param in configuration.GetParameters())
                        {
                            IExtendedAttribute attParam = param.GetAttribute(_ATTRIBUTE_VALUE);
                            IExtendedAttribute attUnit = param.GetAttribute(_ATTRIBUTE_UNITID);
                            if (attParam != null && attUnit != null)
                            {
                                attParam.ValueChanged += new IAttributeValueChangedHandler(
                                    TransformRealValueToDisplayedValueWithoutGPActivity);
                            }
                        }
                    }
                    else if (dicoGpByConfId.ContainsKey(configuration.Id))
                    {
                        // Only configurations that own an interpreter reach this branch. Their
                        // parameters are registered and synchronized with it.
                        struct_GP gp = dicoGpByConfId[configuration.Id];
                        
                        //there are attributes values changes associated to initializations
                        //and parameters pretreatments,no need to send notifications unnecessarily
                        //to drive
                        bInhibateAttributeValueChangedEvent = true;
                        //foreach param belonging to a gp (configuration)
                        foreach (IParameter param in configuration.GetParameters())
                        {
                            IExtendedAttribute attV = param.GetAttribute(_ATTRIBUTE_VALUE);
                            IExtendedAttribute attDispV = param.GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE);
                            IExtendedAttribute attUserFS = param.GetAttribute(_ATTRIBUTE_USERFSVALUE);
                            if (attV != null && attDispV != null)
                            {
                                //get attribute value, add its mnemo to the GP dictionary
                                string sMnemo = param.GetAttribute(_ATTRIBUTE_MNEMO).AsString();
                                // A parameter is registered, and its handlers attached, only when
                                // its mnemo and both of its attributes are new. Reloads therefore
                                // do not add handlers twice. UserFactoryValue must exist, because
                                // its event is used without a null check.
                                if (!gp.dicoParamByMnemo.ContainsKey(sMnemo) && 
                                    !gp.dicoParamMnemoByAttValue.ContainsKey(attV) && 
                                    !gp.dicoParamMnemoByAttValue.ContainsKey(attDispV))
                                {
                                    gp.dicoParamByMnemo.Add(sMnemo, param);
                                    gp.dicoParamMnemoByAttValue.Add(attV, sMnemo);
                                    gp.dicoParamMnemoByAttValue.Add(attDispV, sMnemo);
                                    attV.ValueChanged += new IAttributeValueChangedHandler(ParameterValueHasChanged);
                                    attDispV.ValueChanged += new IAttributeValueChangedHandler(ParameterDispValueHasChanged);
                                    attUserFS.ValueChanged += new IAttributeValueChangedHandler(ParameterUserFSValueChanged);
                                }

                                //if the configuration is being loaded, value are in param,
                                //not in gp
                                if (bConfLoading)
                                {
                                    // When data was loaded, the model holds the values. Each one
                                    // is converted to int, pushed into the interpreter, and all
                                    // attributes are then recomputed from the interpreter.
                                    int value = GetParameterValue(sMnemo, attV, gp.ps3Interpreter);
                                    gp.ps3Interpreter.SetParameterCurrentValue(sMnemo, value);
                                    UpdateParameterValueProperty(gp.dicoParamByMnemo[sMnemo]);
                                    UpdateParameter(this, sMnemo, gp);
                                }
                            }
                        }
                        bInhibateAttributeValueChangedEvent = false;
                        // Without loaded data, the interpreter's factory settings become the
                        // values of every registered parameter in this configuration.
                        if (!bConfLoading)
                        {
                            //intialize user factory settings for this configuration
                            ResetToFactorySettings(gp);
                        }
                    }
                }
                // The persist checkbox is shown only in standard mode, and standard mode also
                // forces Persist to false and unpersists the error parameters.
                if (initialisation)
                {
                    IAttribute persistVisibility = null;
                    if (systemExtraDataPMPort != null)
                    {
                        persistVisibility =
                            systemExtraDataPMPort.GetAttribute("MDL#Environment"
                                               + "|CFG#States"
                                               + "|CFG#ApplicativeStates"
                                               + "|ATB#ShowPersistCheckbox");
                    }
                    if (persistVisibility != null)
                    {
                        if (IsStandardMode())
                        {
                            persistVisibility.ChangeFrom(this,true);
                        }
                        else
                        {
                            persistVisibility.ChangeFrom(this, false);
                        }
                    }
                    // The persist handler is removed before it is added, so reloads keep one
                    // subscription. The GetElement result is dereferenced directly, so the extra
                    // data brick must exist.
                    persistAttribute =
                      base.Kernel.ElementsProvider
                      .GetElement<ParametersManagerBrick>(systemExtraDataPMFullId)
                      .parameterManagerPort.GetAttribute(
                           "MDL#ExtraDataPM" +
                           "|CFG#ErrorStaus|ATB#Persist");
                    if (persistAttribute != null)
                    {
                        persistAttribute.ValueChanged -=
                            persistAttribute_ValueChanged;
                        persistAttribute.ValueChanged +=
                            persistAttribute_ValueChanged;
                        // The value is saved before standard mode overwrites it, so LoadingData
                        // can restore what was stored.
                        errorPersistenceStatusDuringPreatments =
                            persistAttribute.AsBoolean();
                        if (IsStandardMode())
                        {
                            persistAttribute.ChangeFrom(this, false);
                            UpdateErrorParametersPersistance(false);
                        }
                    }

                    // Pretreatments always ends with consistency off. OnTopologyApplied turns it
                    // back on.
                    DisableConsistency();
                }
            }
            // The flag goes down even when the device model is missing.
            isInPretreatmentsMode = false;
        }

        private void persistAttribute_ValueChanged(
            object sender, 
            IAttribute attribute)
        {
            // Applies the new Persist value to the error parameters and asks for an immediate
            // save. NotifyToFDTSaveRequest drops the request during loading or pretreatments.
            bool persist = attribute.AsBoolean();
            UpdateErrorParametersPersistance(persist);
            NotifyToFDTSaveRequest(true);
        }

        /// <summary>
        /// Restores the persistence status of the error parameters once the data is loaded.
        /// </summary>
        /// <param name="dataElement">
        /// the data element being loaded.
        /// </param>
        protected override void LoadingData(XmlElement dataElement)
        {
            // persistAttribute must have been set by Pretreatments. The handler is detached while
            // the value saved before pretreatments is restored, so the restore raises no save
            // request.
            base.LoadingData(dataElement);
            persistAttribute.ValueChanged -=
                    persistAttribute_ValueChanged;
            // Restoring both the persisted flags and the attribute puts the checkbox back in line
            // with the saved error parameters.
            UpdateErrorParametersPersistance(errorPersistenceStatusDuringPreatments);
            persistAttribute.ChangeFrom(this, errorPersistenceStatusDuringPreatments);
            persistAttribute.ValueChanged += persistAttribute_ValueChanged;
            errorPersistenceStatusDuringPreatments = false;
        }

        /// <summary>
        /// Sets the persist parameter false for list of parameters
        /// under faults
        /// </summary>
        /// <param name="persist">True or False as persist value.</param>
        private void UpdateErrorParametersPersistance(bool persist)
        {
            //FaultsDataSources Group
            UpdateParameterPersistance(deviceModel.GetGroup("FaultDataSources"), persist);
            //HMIS parameter
            deviceModel.GetConfiguration("RAM").GetParameter("HMIS").Persisted = persist;
            //LTF parameter
            deviceModel.GetConfiguration("RAM").GetParameter("LFT").Persisted = persist;
            //ETA parameter
            deviceModel.GetConfiguration("RAM").GetParameter("ETA").Persisted = persist;
            //PS30 parameter
            deviceModel.GetConfiguration("RAM").GetParameter("PS30").Persisted = persist;
            //DF1 To DF6 Parameters
            for (int i = 1; i <= 6; i++)
            {
                // The names are built as "DF" + i, so the loop covers DF1 to DF6. Each must exist
                // in RAM, as must HMIS, LFT, ETA and PS30.
                deviceModel.GetConfiguration("RAM").GetParameter("DF" + i).Persisted = persist;
            }
        }
        /// <summary>
        /// To set the persisted status for all subgroup parameters
        /// of the given group recursively
        /// </summary>
        /// <param name="group">Model group (FaultDataSources)</param>
        /// <param name="persist">True or False as persist value</param>
        private void UpdateParameterPersistance(IGroup group, bool persist)
        {
            // Direct parameters are updated first, then each subgroup recursively, so nested
            // groups of any depth are covered.
            foreach (IParameter param in group.GetParameters())
            {
                param.Persisted = persist;
            }

            foreach (IGroup subGroup in group.GetSubgroups())
            {
                UpdateParameterPersistance(subGroup,persist);
            }
        }
        /// <summary>
        /// due to a change of status of motorrunning,forcedlocalandcurrentinjection boolean 
        /// attributes, the associated parameters will be updated
        /// </summary>
        /// <param name="sender">attribute value changed event sender</param>
        /// <param name="attribute">Iattribute</param>
        private void statusAttribute_ValueChanged(object sender, IAttribute attribute)
        {
            // Any change of a status attribute recomputes gating-off and forced-local states from
            // all three attributes together.
            UpdateReadOnlyPropertyOfParameters();
        }

        /// <summary>
        /// Computes the displayed value of a fault parameter from its real value and
        /// the number of decimals of its unit
        /// </summary>
        private void TransformRealValueToDisplayedValueWithoutGPActivity(object sender,
            IAttribute attribute)
        {
            // The value is divided by 10 once per decimal of the parameter's unit. For example,
            // Value 1234 with DecimalNb 2 gives 123.4 and then 12.34, written as "12.34". With no
            // unit, digit stays 0 and the integer is shown as is.
            ushort digit = 0;
            if (attribute != null)
            {
                IParameter param = (IParameter)attribute.Parent;
                if (param != null)
                {
                    IExtendedAttribute attUnitId = param.GetAttribute(_ATTRIBUTE_UNITID);
                    if (attUnitId != null)
                    {
                        // The indexer throws KeyNotFoundException when the UnitId value is not a
                        // known unit parameter Id.
                        IParameter paramUnit = dicoUnitParameterById[attUnitId.AsString()];
                        if (paramUnit != null)
                        {
                            digit = Convert.ToUInt16(paramUnit.GetAttribute(
                                _ATTRIBUTE_DECIMAL_NB).AsObject());
                        }
                    }
                    IExtendedAttribute attValue = param.GetAttribute(_ATTRIBUTE_VALUE);
                    if (attValue != null)
                    {
                        // The arithmetic uses decimal, so the divisions by 10 give exact digits.
                        // For example, -5 with one decimal becomes "-0.5".
                        Int32 valInt = Convert.ToInt32(attValue.AsObject());
                        decimal value = Convert.ToDecimal(valInt, CultureInfo.InvariantCulture);
                        int count = 0;
                        while (count < digit)
                        {
                            value = value / 10;
                            count++;
                        }
                        string valueStr = Convert.ToString(value,CultureInfo.InvariantCulture);

                        IExtendedAttribute attDispValue = param.
                            GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE);
                        if (attDispValue != null)
                        {
                            attDispValue.ChangeFromString(this, valueStr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// reset all parameters to factory settings
        /// </summary>
        public virtual void ResetToFactorySettings()
        {
            // _DEVICE_CONFIG[2] is "RAM", so only the RAM interpreter is reset, and only if RAM
            // has an interpreter.
            if (dicoGpByConfId.ContainsKey(_DEVICE_CONFIG[2]))
            {
                ResetToFactorySettings(dicoGpByConfId[_DEVICE_CONFIG[2]]);
            }
        }

        /// <summary>
        /// reset all parameters of struct_gp to factory settings
        /// </summary>
        /// <param name="GP"></param>
        public virtual void ResetToFactorySettings(struct_GP GP)
        {
            // The reset and the write-back both run under lockObj, so no value change reaches the
            // interpreter between them.
            List<string> registeredMnemos;
            lock (lockObj)
            {
                GP.ps3Interpreter.ResetToFactorySettings();
                // Each mnemo occurs twice among these values, once for Value and once for
                // DisplayedValue, so every registered parameter is updated twice.
                registeredMnemos = new List<string>(GP.dicoParamMnemoByAttValue.Values);
                UpdateParameters(this, registeredMnemos, GP);
            }
        }

        /// <summary>
        /// Returns the input unchanged unless the attribute is an integer type, or an enumerable
        /// whose text is numeric, registered with a configuration interpreter. The text is parsed
        /// with NumberStyles.Any and the invariant culture, so "1,000" parses as 1000. Text that
        /// does not parse also stays unchanged.
        /// </summary>
        public string TransformRealValueToDisplayedValue(
            IAttribute relatedAttribute,
            string realValue)
        {
            string displayedValue = realValue;
            if (relatedAttribute.Parent != null)
            {
                if (
                    (relatedAttribute is Int16Attribute ||
                    relatedAttribute is Int32Attribute ||
                    relatedAttribute is UInt16Attribute ||
                    relatedAttribute is UInt32Attribute ||
                    (relatedAttribute is IEnumerableAttribute &&
                    IsNumeric(displayedValue))))
                {
                    IParameter param = (IParameter)relatedAttribute.Parent;
                    if (param.Parent is IConfiguration)
                    {
                        IConfiguration config = (IConfiguration)param.Parent;
                        string config_id = config.Id;
                        if (dicoGpByConfId.ContainsKey(config_id))
                        {
                            struct_GP gp = dicoGpByConfId[config_id];

                            if (gp.dicoParamMnemoByAttValue.ContainsKey(relatedAttribute))
                            {

                                Ps3Interpreter.IPs3Interpreter ps3Interpreter = gp.ps3Interpreter;
                                string paramMnemo = gp.dicoParamMnemoByAttValue[relatedAttribute];

                                Int32 ps3value = 0;
                                // Only when parsing succeeds does the interpreter format the
                                // value.
                                bool success = Int32.TryParse(realValue, NumberStyles.Any, CultureInfo.InvariantCulture, out ps3value);

                                if (success)
                                {
                                    displayedValue = ps3Interpreter.
                                      TransformRealValueToDisplayedValue(paramMnemo, ps3value);
                                }
                            }
                        }
                    }
                }

            }
            return displayedValue;
        }

        /// <summary>
        /// Mirrors the real-to-displayed conversion. An exception from the interpreter makes the
        /// result null, so callers must accept null as "not convertible".
        /// </summary>
        public string TransformDisplayedValueToRealValue(
            IAttribute relatedAttribute,
            string displayedValue)
        {
            string realValue = displayedValue;
            if (relatedAttribute.Parent != null)
            {
                if (
                    (relatedAttribute is Int16Attribute ||
                    relatedAttribute is Int32Attribute ||
                    relatedAttribute is UInt16Attribute ||
                    relatedAttribute is UInt32Attribute ||
                    (relatedAttribute is IEnumerableAttribute &&
                    IsNumeric(displayedValue))))
                {
                    IParameter param = (IParameter)relatedAttribute.Parent;
                    if (param.Parent is IConfiguration)
                    {
                        IConfiguration config = (IConfiguration)param.Parent;
                        string config_id = config.Id;
                        if (dicoGpByConfId.ContainsKey(config_id))
                        {
                            struct_GP gp = dicoGpByConfId[config_id];

                            if (gp.dicoParamMnemoByAttValue.ContainsKey(relatedAttribute))
                            {
                                Ps3Interpreter.IPs3Interpreter ps3Interpreter = gp.ps3Interpreter;
                                string paramMnemo = gp.dicoParamMnemoByAttValue[relatedAttribute];
                                try
                                {
                                    realValue = Convert.ToString(
                                        ps3Interpreter.
                                        TransformDisplayedValueToRealValue(paramMnemo,
                                        displayedValue),CultureInfo.InvariantCulture);
                                }
                                catch
                                {
                                    realValue = null;

                                }
                            }
                        }
                    }
                }
            }
            return realValue;
        }

        /// <summary>
        /// NumberStyles.Number with the invariant culture accepts signs, a dot decimal and comma
        /// thousands separators, but no exponent: "1,234.5" is numeric and "1e3" is not.
        /// </summary>
        private bool IsNumeric(string valueToTest)
        {
            double dNB;
            return (double.TryParse(valueToTest,
                                   NumberStyles.Number,
                                   CultureInfo.InvariantCulture, out dNB));

        }

        private bool IsNumeric(string valueToTest , string sMnemo)
        {
            bool boolResult = false;
            // Mnemos in enumMnemosWithNumericDisplay always report non-numeric, so the caller
            // takes the attribute's own displayed text instead of the interpreter's value.
            if (!enumMnemosWithNumericDisplay.Contains(sMnemo))
            {
                double dNB;
                boolResult = (double.TryParse(valueToTest,
                                                NumberStyles.Number,
                                                CultureInfo.InvariantCulture, out dNB));
            }
            return (boolResult);

        }


        /// <summary>
        /// Handles the change of a parameter value: sends it to the ps3 interpreter and
        /// updates the parameters impacted by the change
        /// </summary>
        /// <param name="sender">the object that changed the value</param>
        /// <param name="attribute">IAttribute whose value has changed</param>
        protected virtual void ParameterValueHasChanged(object sender,
            IAttribute attribute)
        {
            // The whole handler, including the dataset state update, runs under lockObj.
            lock (lockObj)
            {
                // Nested notifications raised by the write-back below see the guard set and skip
                // the interpreter step.
                if (!bModelIsLoading && !gpAccessInProgressNotifNotAllowed)
                {
                    gpAccessInProgressNotifNotAllowed = true;

                    IParameter parameter = (IParameter)attribute.Parent;
                    IConfiguration config = (IConfiguration)parameter.Parent;
                    string config_id = config.Id;

                    // This handler is attached only to Value attributes of configurations with an
                    // interpreter, so the lookup finds an entry.
                    struct_GP gp = dicoGpByConfId[config_id];
                    
                    //Real param value has changed because by application or because
                    //displayed value has changed
                    if (gp.dicoParamMnemoByAttValue.ContainsKey(attribute))
                    {
                        Ps3Interpreter.IPs3Interpreter ps3Interpreter = gp.ps3Interpreter;
                        string sMnemo = gp.dicoParamMnemoByAttValue[attribute];
                        // The new value is converted to int by GetParameterValue, and types it
                        // cannot read become 0.
                        int value = GetParameterValue(sMnemo, attribute, ps3Interpreter);
                        // When the interpreter accepts the value, the modified properties are
                        // refreshed and the affected parameters rewritten. When it rejects it,
                        // only the displayed value, displayed factory value and displayed limits
                        // are recomputed from the interpreter.
                        if (ps3Interpreter.SetParameterCurrentValue(sMnemo, value))
                        {
                            UpdateParameterValueProperty(gp.dicoParamByMnemo[sMnemo]);

                            List<string> listParamsMnemoToUpdate;

                            //if the changed parameter is not in monitored parameters,
                            //we cannot be sure that we don't have to update other
                            //parameters of the list
                            if (!monitoredParameters.Contains(sMnemo))
                            {
                                //get the list of parameters that have to be updated
                                listParamsMnemoToUpdate = ps3Interpreter.
                                    GetParametersThatHaveBeenModified();
                            }
                            else
                            {
                                //else we only update the modified parameter
                                listParamsMnemoToUpdate = new List<string>() { sMnemo };
                            }
                            UpdateParameters(sender, listParamsMnemoToUpdate, gp);
                            NotifyToFDTOnParameterChanged();
                        }
                        else
                        {
                            IParameter param = gp.dicoParamByMnemo[sMnemo];
                            UpdateParameterDisplayedValueAttribute(sender, sMnemo, param,
                                gp.ps3Interpreter);
                            UpdateParameterDisplayFactoryValueAttribute(sender, sMnemo, param,
                                gp.ps3Interpreter);

                            UpdateParameterDisplayedMinValueAttribute(sender, sMnemo, param,
                                gp.ps3Interpreter);
                            UpdateParameterDisplayedMaxValueAttribute(sender, sMnemo, param,
                                gp.ps3Interpreter);
                        }
                    }
                    // The guard is cleared only on this normal path.
                    gpAccessInProgressNotifNotAllowed = false;
                }
                //this will change the dataset state from NO_DATASET_MODIFIED to VALID_MODIFIED
                //on any ps3 parameter value change if its topology status is valid, except the
                //changes made while models load or pretreatments run
                if (!bModelIsLoading && !isInPretreatmentsMode &&
                    sytemDevice.IsTopologyInitialized && 
                    this.dataSetState.AsString() != VALID_MODIFIED)
                {
                    // This runs even for nested notifications blocked by the guard above, so a
                    // value rewritten by the interpreter also marks the dataset as modified.
                    this.dataSetState.ChangeFromString(this, VALID_MODIFIED);
                }
            }
        }

        /// <summary>
        /// Uses the parameter Id as the mnemo, so registered parameters are expected to have an Id
        /// equal to their Mnemo attribute. The dictionary lookup throws when they differ.
        /// </summary>
        protected virtual void ParameterUserFSValueChanged(object sender, IAttribute attribute)
        {
            IParameter parameter = (IParameter)attribute.Parent;
            IConfiguration config = (IConfiguration)parameter.Parent;
            string config_id = config.Id;
            struct_GP gp = dicoGpByConfId[config_id];
            string sMnemo = parameter.Id;
            Ps3Interpreter.IPs3Interpreter ps3Interpreter = gp.ps3Interpreter;
            UpdateParameterDisplayFactoryValueAttribute(sender, sMnemo, parameter, ps3Interpreter);

            UpdateParameterValueProperty(gp.dicoParamByMnemo[sMnemo]);
        }

        /// <summary>
        /// Enum and string types take the attribute's own displayed text and write it only when it
        /// changed. Numeric types are formatted by the interpreter: from the user factory value
        /// when CGTY is "OEM", or from the interpreter default when it is "CUS".
        /// </summary>
        protected virtual void UpdateParameterDisplayFactoryValueAttribute(object sender, string sMnemo,
          IParameter parameter, Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            IExtendedAttribute attDispValue = parameter.GetAttribute(_ATTRIBUTE_DISPLAYED_FACTORYVALUE);
            IAttribute attUserValue = parameter.GetAttribute(_ATTRIBUTE_USERFSVALUE);
            if (attDispValue != null)
            {
                if (attUserValue.DataType is IEnumDerivedType || attUserValue.DataType is StringType)
                {
                    string calculatedValue = attUserValue.AsDisplayedValue();
                    if (!calculatedValue.Equals(attDispValue.AsString()))
                    {
                        attDispValue.ChangeFromString(sender, calculatedValue);
                    }
                }
                else
                {
                    int value = Convert.ToInt32(attUserValue.AsObject(),
                                                CultureInfo.InvariantCulture);
                    string str_value = null;
                    // For any other CGTY text, str_value stays null, and that null is what
                    // ChangeFromString receives.
                    if (cgtyAttribute.AsString() == "OEM")
                    {
                        str_value = ps3Interpreter.GetParameterDisplayedValue(sMnemo, value);
                    }
                    else if (cgtyAttribute.AsString() == "CUS")
                    {
                        str_value = ps3Interpreter.GetParameterDisplayedDefaultValue(sMnemo);
                    }
                    attDispValue.ChangeFromString(sender, str_value);
                }
            }
        }
        /// <summary>
        /// Updates all parameters whose mnemo is in listParamsMnemoToUpdate
        /// </summary>
        /// <param name="gp">the gp instance gettting updated</param>
        /// <param name="listParamsMnemoToUpdate">the list of parameters getting updated</param>
        protected virtual void UpdateParameters(
            object sender,
            List<string> listParamsMnemoToUpdate,
            struct_GP gp)
        {
            // The flag brackets the whole batch, and each mnemo is updated in list order.
            bInhibateAttributeValueChangedEvent = true;
            foreach (string sMnemo in listParamsMnemoToUpdate)
            {
                UpdateParameter(sender, sMnemo, gp);
            }
            bInhibateAttributeValueChangedEvent = false;
        }
        /// <summary>
        /// indicates that concrete sub classes regarding nano1,nano2,nano3 will implement
        /// methods pertaining to display value change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="attribute"></param>
        protected virtual void ParameterDispValueHasChanged(object sender,
            IAttribute attribute)
        {

        }



        /// <summary>
        /// Reads the attribute as an int according to the interpreter's type for the mnemo. For
        /// Enumerate or Mixed mnemos whose attribute is not enum or mixed typed, and for Unknown,
        /// the text is "System.Object", so parsing fails and 0 is returned.
        /// </summary>
        protected int GetParameterValue(string sMnemo, IAttribute attribute, 
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            Ps3Interpreter.Parameter.enumType enumType = ps3Interpreter.getParameterType(sMnemo);
            object value = new object();
            switch (enumType)
            {
                case Ps3Interpreter.Parameter.enumType.Simple:
                    value = attribute.AsObject();
                    break;
                case Ps3Interpreter.Parameter.enumType.Enumerate:
                    if (attribute.DataType is AbstractEnumType || attribute.DataType is AbstractMixedType)
                    {
                        value = attribute.AsObject();
                    }
                    break;
                case Ps3Interpreter.Parameter.enumType.Mixed:
                    if (attribute.DataType is AbstractEnumType || attribute.DataType is AbstractMixedType)
                    {
                        value = attribute.AsObject();
                    }
                    break;
                case Ps3Interpreter.Parameter.enumType.Register:
                    value = attribute.AsObject();
                    break;
                case Ps3Interpreter.Parameter.enumType.Communication:
                    value = attribute.AsObject();
                    break;
                case Ps3Interpreter.Parameter.enumType.Unknown:
                    break;
            }

            // TryParse leaves 0 for anything not an Int32 text, so "12.5" and values beyond the
            // Int32 range both become 0.
            Int32.TryParse(value.ToString(), out int parseValue);
            return parseValue;
        }

        /// <summary>
        /// update all the attributes that value can have depending on its type
        /// </summary>
        /// <param name="sender">the object that notified to parameter the modification</param>
        protected virtual void UpdateParameter(object sender, string sMnemo, struct_GP gp)
        {
            // Communication and Unknown mnemos get no attribute updates from the interpreter.
            Ps3Interpreter.Parameter.enumType enumType = gp.ps3Interpreter.getParameterType(sMnemo);

            switch (enumType)
            {
                case Ps3Interpreter.Parameter.enumType.Simple:
                    UpdateSimpleParameterAttributes(sender, sMnemo, gp);
                    break;

                case Ps3Interpreter.Parameter.enumType.Enumerate:
                    UpdateEnumerateParameterAttributes(sender, sMnemo, gp);
                    break;

                case Ps3Interpreter.Parameter.enumType.Register:
                    UpdateRegisterParameterAttribute(sender, sMnemo, gp);
                    break;

                case Ps3Interpreter.Parameter.enumType.Mixed:
                    UpdateMixedParameterAttributes(sender, sMnemo, gp);
                    break;

                case Ps3Interpreter.Parameter.enumType.Unknown:
                    break;

                case Ps3Interpreter.Parameter.enumType.Communication:
                    break;
            }

            // Factory seeding happens only during pretreatments and only for registered mnemos.
            if (this.isInPretreatmentsMode && gp.dicoParamByMnemo.ContainsKey(sMnemo))
            {
                // Without loaded data, FactoryValue is refreshed from the interpreter and then
                // copied into UserFactoryValue on the same parameter, because the copy source and
                // target are that one parameter.
                if (!this.bAConfIsLoading)
                {
                    UpdateParameterFactoryValueAttribute(
                        sender, 
                        sMnemo,
                        gp.dicoParamByMnemo[sMnemo],
                        gp.ps3Interpreter);
                    
                    //Apply only when no configuration is loaded.
                    //set userfs=fs to the parameter
                    modelCopier.Reset();
                    modelCopier.AddAttributeToCopy(
                        _ATTRIBUTE_FSVALUE,
                        _ATTRIBUTE_USERFSVALUE);
                    IConfiguration RAMCfg = deviceModel.GetConfiguration(_DEVICE_CONFIG[2]);
                    if (RAMCfg != null)
                    {
                        modelCopier.CopyParameter(
                            gp.dicoParamByMnemo[sMnemo],
                            gp.dicoParamByMnemo[sMnemo]);
                    }
                }
                // The displayed factory value is refreshed on every pretreatment update, whether
                // or not data was loaded.
                UpdateParameterDisplayFactoryValueAttribute(
                    sender, sMnemo,
                    gp.dicoParamByMnemo[sMnemo],
                    gp.ps3Interpreter);
            }
        }

        /// <summary>
        /// This method updates the ReadOnly property of displayed value attributes based on
        /// the drive connection status and launches a function to update gatingOff condition
        /// alone if connected and forcedLocal independently
        /// </summary>
        public virtual void UpdateReadOnlyPropertyOfParameters()
        {
            // Works out two independent states: gating off, true when the motor runs or current is
            // injected on a connected drive, and forced local, true when forced local is set on a
            // connected drive. ReadOnly properties of RAM parameters are rewritten only when a
            // state changes.
            IDeviceBrick systemBrick;
            IAttribute connectionStatus;
            IParameter parameter;
            IConfiguration applicativeStatesConfig;
            bool motorRunning;
            bool currentInj;
            bool forcedLocal;
            bool isConnected;

            // The system brick, its extra data port and the Environment model must all exist.
            // Otherwise nothing changes and the status bar is untouched.
            systemBrick = base.Kernel.ElementsProvider.GetElement<DeviceBrick>(SYSTEM_BRICK_PATH);
            if (systemBrick != null)
            {
                IParametersManagerPort extraDataPMPort =
                    systemBrick.ExtraDataParametersManager;
                if (extraDataPMPort != null)
                {
                    IModel environmentModel = extraDataPMPort.GetModel(ENVIRONEMENT_MODEL_ID);
                    if (environmentModel != null)
                    {
                        // The status bar shows an operation label and a rolling progress bar
                        // during the update, and both are cleared at the end.
                        if (currentOperationLabelAttribute != null)
                        {
                            currentOperationLabelAttribute.ChangeFrom(
                                this, Properties.Resources.UPDATE_GATTINGOFF);
                        }
                        if (rollingAttrib != null)
                        {
                            rollingAttrib.ChangeFrom(this, true);
                        }

                        environmentModel.GetConfiguration(DEVICE_STATES_CONFIG);
                        applicativeStatesConfig = environmentModel.
                            GetConfiguration(APPLICATIVE_STATES_CONFIG);
                        parameter = applicativeStatesConfig.GetParameter("ConnexionStatus");
                        connectionStatus = parameter.GetAttribute("value");
                        // Only the exact text "ONLINE" counts as connected.
                        if (connectionStatus.AsString() == "ONLINE")
                        {
                            isConnected = true;
                        }
                        else
                        {
                            isConnected = false;
                        }

                        //1. For gating off condition
                        motorRunning = motorRunStatusAttribute.AsBoolean();
                        currentInj = currentInjectionStatusAttribute.AsBoolean();
                        // The forced-local attribute is optional; a device without it is never
                        // forced local.
                        forcedLocal = (forcedLocalAttribute != null) && forcedLocalAttribute.AsBoolean();
                        // For example, motor stopped and no injection gives false whatever the
                        // connection is. Motor running and online gives true. Motor running but
                        // offline gives false.
                        if ((gatingOffActivated != 
                            ((!motorRunning && !currentInj) ? false : isConnected)))
                        {
                            gatingOffActivated = (!motorRunning && !currentInj) ? false : isConnected;
                            IConfiguration RAMCfg = deviceModel.GetConfiguration("RAM");
                            IList<IParameter> ramCfgParameters = RAMCfg.GetParameters();

                            //Enable the lockUI parameter
                            IAttribute lockUI = deviceModel.GetConfiguration("UIManagement").
                                GetParameter("LockUI").GetAttribute(_ATTRIBUTE_VALUE);
                            if (lockUI != null)
                            {
                                // LockUI is set to true around the ReadOnly rewrites and reset to
                                // false afterwards.
                                lockUI.ChangeFrom(this, true);
                                string sMutableStatus;
                                foreach (IParameter param in ramCfgParameters)
                                {
                                    sMutableStatus = param.GetAttribute(_ATTRIBUTE_MUTABLE).AsString();
                                    // Every RAM parameter must have a MutableValue attribute.
                                    // While forced local is active, GatingOff parameters are not
                                    // switched here and keep their forced-local state.
                                    if (!forcedLocalActivated && sMutableStatus.Equals("GatingOff"))
                                    {
                                        mutableParameters.Add(param);
                                        UpdateReadOnlyStatusOfParameters(param, gatingOffActivated);
                                    }
                                }
                                //Disable the lockUI parameter
                                lockUI.ChangeFrom(this, false);
                            }
                        }
                        //End of gating off condition
                          
                        //2. For forced local
                        if (forcedLocalActivated != ((!forcedLocal) ? false : isConnected))
                        {
                            // For example, forced local set and online gives true, while forced
                            // local set but offline gives false.
                            forcedLocalActivated = (!forcedLocal) ? false : isConnected;
                            IConfiguration RAMCfg = deviceModel.GetConfiguration("RAM");
                            IList<IParameter> ramCfgParameters = RAMCfg.GetParameters();
                            foreach (IParameter param in ramCfgParameters)
                            {
                                // A parameter is skipped only when gating off is active and the
                                // parameter was recorded in mutableParameters. Every other RAM
                                // parameter takes the forced-local state on both Value and
                                // DisplayedValue.
                                if (!gatingOffActivated ||
                                    mutableParameters == null ||
                                    !mutableParameters.Contains(param))
                                {
                                    param.GetAttribute(_ATTRIBUTE_VALUE).GetProperty(_PROPERTY_READONLY).
                                    ChangeFromString(this, forcedLocalActivated.ToString());
                                    param.GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE).GetProperty(_PROPERTY_READONLY).
                                    ChangeFromString(this, forcedLocalActivated.ToString());
                                }
                            }
                        }

                        //End of forced local

                        //End of update the readonly status of all required params
                        if (currentOperationLabelAttribute != null)
                        {
                            // Clearing the label and rolling mode ends the status bar feedback
                            // started at the top.
                            currentOperationLabelAttribute.ChangeFrom(this, 
                                string.Empty);
                        }
                        if (rollingAttrib != null)
                        {
                            rollingAttrib.ChangeFrom(this, false);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Update the ReadOnly property of displayed value attributes
        /// </summary>
        private void UpdateReadOnlyStatusOfParameters(IParameter parameter, bool updatingStatus)
        {
            // The same ReadOnly text goes onto the raw and displayed attributes, so both stay
            // editable together or locked together.
            parameter.GetAttribute(_ATTRIBUTE_VALUE).GetProperty(_PROPERTY_READONLY).
                        ChangeFromString(this, updatingStatus.ToString());
            parameter.GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE).GetProperty(_PROPERTY_READONLY).
                        ChangeFromString(this, updatingStatus.ToString());
        }
        /// <summary>
        /// This method update the gatingOn property of displayed value attributes
        /// </summary>
        /// <param name="param">Parameter to update</param>
        public virtual void UpdateGatingOnStatus(IParameter param)
        {
            // Only the "GatingOff" marker is handled. Any other MutableValue leaves the ReadOnly
            // properties as they are.
            string MutableStatus = param.GetAttribute(_ATTRIBUTE_MUTABLE).AsString();
            if (!string.IsNullOrEmpty(MutableStatus))
            {
                switch (MutableStatus)
                {
                    case "GatingOff":
                        param.GetAttribute(_ATTRIBUTE_VALUE).GetProperty(_PROPERTY_READONLY).
                            ChangeFromString(this, gatingOffActivated.ToString());
                        param.GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE).GetProperty(_PROPERTY_READONLY).
                            ChangeFromString(this, gatingOffActivated.ToString());
                        break;
                }
            }
        }
        /// <summary>
        /// This method update the properties of displayed value attributes
        /// </summary>
        /// <param name="param">Parameter to update</param>
        public virtual void UpdateParameterValueProperty(IParameter param)
        {
            // A null parameter is ignored. Otherwise Value, DisplayedValue and UserFactoryValue
            // must all exist.
            if (param == null)
            {
                return;
            }
            IExtendedAttribute attV = param.GetAttribute(_ATTRIBUTE_VALUE);
            IExtendedAttribute attDispV = param.GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE);
            IExtendedAttribute attUserFS = param.GetAttribute(_ATTRIBUTE_USERFSVALUE);
            IAttribute prop = attV.GetProperty(_PROPERTY_MODIFIEDFS);
            // The comparison is on text: Value "50" against UserFactoryValue "50" clears
            // ModifiedFS on both attributes, and any difference sets it.
            if (attV.AsString() != attUserFS.AsString())
            {
                prop.ChangeFrom(this, true);
                prop = attDispV.GetProperty(_PROPERTY_MODIFIEDFS);
                prop.ChangeFrom(this, true);
            }
            else
            {
                prop.ChangeFrom(this, false);
                prop = attDispV.GetProperty(_PROPERTY_MODIFIEDFS);
                prop.ChangeFrom(this, false);
            }

            // ModifiedSave is set on every call, with or without a real change. SaveModelDatas
            // clears it again.
            prop = attV.GetProperty(_PROPERTY_MODIFIEDSAVE);
            prop.ChangeFrom(this, true);
            prop = attDispV.GetProperty(_PROPERTY_MODIFIEDSAVE);
            prop.ChangeFrom(this, true);
        }

        /// <summary>
        /// Missing ModifiedSave properties are skipped, but Value and DisplayedValue must exist.
        /// </summary>
        public virtual void ResetModifiedSaveProperty(IParameter param)
        {
            IExtendedAttribute attV = param.GetAttribute(_ATTRIBUTE_VALUE);
            IExtendedAttribute attDispV = param.GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE);
            IAttribute prop = attV.GetProperty(_PROPERTY_MODIFIEDSAVE);
            if (prop != null)
            {
                prop.ChangeFrom(this, false);
            }
            prop = attDispV.GetProperty(_PROPERTY_MODIFIEDSAVE);
            if (prop != null)
            {
                prop.ChangeFrom(this, false);
            }
        }

        /// <summary>
        /// update parameter of struct_gp gp having sMnemo as mnemo
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="gp">the gp where the parameter belongs</param>
        protected virtual void UpdateSimpleParameterAttributes(
            object sender,
            string sMnemo,
            struct_GP gp)
        {
            // Limits and the range are refreshed before the factory values, Value and the
            // displayed attributes, which are all read from the same interpreter state.
            if (gp.dicoParamByMnemo.ContainsKey(sMnemo))
            {
                IParameter param = gp.dicoParamByMnemo[sMnemo];
                UpdateSimpleParameterMinValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateSimpleParameterMaxValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateSimpleParameterAttributeRange(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterFactoryValueAttributes(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedMinValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedMaxValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
            }
        }

        /// <summary>
        /// update the enum parameter of struct_gp gp having sMnemo as mnemo
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="gp">the gp where the parameter belongs</param>
        protected virtual void UpdateEnumerateParameterAttributes(
            object sender,
            string sMnemo,
            struct_GP gp)
        {
            // Enum parameters have no numeric limits. Their range is the list of possible values.
            if (gp.dicoParamByMnemo.ContainsKey(sMnemo))
            {
                IParameter param = gp.dicoParamByMnemo[sMnemo];
                UpdateEnumParameterAttributeRange(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterFactoryValueAttributes(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
            }
        }

        /// <summary>
        /// Updates the state of the RangeChanged attribute.
        /// This allows nano UI to handle range change notification on parameters.
        /// </summary>
        /// <param name="parameter">Parameter which Range is changed</param>
        private void UpdateRangeChangedAttributeStatus(IParameter parameter)
        {
            // The flag is flipped rather than set, so every range update produces a change event
            // even when the flag was already true.
            var rangeChangedAttribute = parameter.GetAttribute(RangeChangedAttributeName) as BooleanAttribute;
            if (rangeChangedAttribute != null)
            {
                var oldState = rangeChangedAttribute.AsBoolean();
                rangeChangedAttribute.ChangeFrom(this, !oldState);
            }
        }

        /// <summary>
        /// update the factory value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateParameterFactoryValueAttributes(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // Factory value, user factory value and displayed factory value are refreshed in that
            // order, so the displayed text is computed from the new user factory value.
            UpdateParameterFactoryValueAttribute(sender, sMnemo, parameter, ps3Interpreter);
            UpdateParameterUserFactoryValueAttribute(sender, sMnemo, parameter, ps3Interpreter);
            UpdateParameterDisplayFactoryValueAttribute(sender, sMnemo, parameter, ps3Interpreter);
        }

        /// <summary>
        /// update userfs of a param depending on CGTY attribute value
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateParameterUserFactoryValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            //check if attribute exists (nano2 specific attribute)
            IExtendedAttribute attUserFS = parameter.GetAttribute(_ATTRIBUTE_USERFSVALUE);
            // A CGTY other than "CUS", including a missing CGTY, copies the Conf1 value of the
            // same Id. "CUS" takes the interpreter default. Text comparisons keep unchanged values
            // from raising change events.
            if (attUserFS != null)
            {
                //factory value management
                if (cgtyAttribute != null && cgtyAttribute.AsString() != "CUS")
                {
                    //copy conf1 values in user factory settings fs
                    IConfiguration config1 = deviceModel.GetConfiguration("Conf1");
                    if (config1 != null)
                    {
                        IParameter param = config1.GetParameter(sMnemo);
                        if (param != null)
                        {
                            IExtendedAttribute att = param.GetAttribute(_ATTRIBUTE_VALUE);
                            object value = att.AsObject();
                            if (value.ToString() != attUserFS.AsObject().ToString())
                            {
                                attUserFS.ChangeFrom(sender, value);
                            }
                        }
                    }
                }
                else
                {
                    int value = ps3Interpreter.GetParameterDefaultValue(sMnemo);
                    string toCompare = value.ToString();
                    if (toCompare != attUserFS.AsObject().ToString())
                    {
                        attUserFS.ChangeFrom(sender, value);
                    }
                }
            }
        }
        /// <summary>
        /// update the mixed parameter of struct_gp gp having sMnemo as mnemo
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="gp">the gp where the parameter belongs</param>
        protected virtual void UpdateMixedParameterAttributes(
            object sender,
            string sMnemo,
            struct_GP gp)
        {
            // Mixed parameters get numeric limits like simple ones, plus the possible values in
            // their range.
            if (gp.dicoParamByMnemo.ContainsKey(sMnemo))
            {
                IParameter param = gp.dicoParamByMnemo[sMnemo];
                UpdateSimpleParameterMinValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateSimpleParameterMaxValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateMixedParameterAttributeRange(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterFactoryValueAttributes(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedMinValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedMaxValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
            }
        }

        /// <summary>
        /// update register parameter of struct_gp gp having sMnemo as mnemo
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="gp">the gp where the parameter belongs</param>
        protected virtual void UpdateRegisterParameterAttribute(
            object sender,
            string sMnemo,
            struct_GP gp)
        {
            // Register parameters get no limits or range, only factory values, Value and the
            // displayed value.
            if (gp.dicoParamByMnemo.ContainsKey(sMnemo))
            {
                IParameter param = gp.dicoParamByMnemo[sMnemo];
                UpdateParameterFactoryValueAttributes(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
                UpdateParameterDisplayedValueAttribute(sender, sMnemo, param, gp.ps3Interpreter);
            }
        }

        /// <summary>
        /// update value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateParameterValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // The interpreter's current value is written even when it equals the present one, and
            // the modified properties are then refreshed.
            IExtendedAttribute att = parameter.GetAttribute(_ATTRIBUTE_VALUE);
            if (att != null)
            {
                //Ps3 value of current value
                int value = ps3Interpreter.GetParameterCurrentValue(sMnemo);
                att.ChangeFrom(sender, value);
                UpdateParameterValueProperty(parameter);
            }
        }

        /// <summary>
        /// update factory value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateParameterFactoryValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // FactoryValue follows the interpreter default only when CGTY is "CUS". Otherwise it
            // keeps its model value.
            IExtendedAttribute att = parameter.GetAttribute(_ATTRIBUTE_FACTORYVALUE);
            if (att != null)
            {
                //factory value management
                if (cgtyAttribute != null && cgtyAttribute.AsString() == "CUS")
                {
                    int value = ps3Interpreter.GetParameterDefaultValue(sMnemo);
                    string toCompare = value.ToString();
                    if (toCompare != att.AsObject().ToString())
                    {
                        att.ChangeFrom(sender, value);
                    }
                }
            }
        }
        
        /// <summary>
        /// update min value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateSimpleParameterMinValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // The value is written only when its text differs, which avoids a change event for an
            // unchanged minimum.
            IExtendedAttribute att = parameter.GetAttribute(_ATTRIBUTE_MINVALUE);

            if (att != null)
            {
                //Conversion to int of get_min
                int value = ps3Interpreter.GetNumericalParameterMinValue(sMnemo);
                string toCompare = value.ToString();
                if (!toCompare.Equals(att.AsString()))
                {
                    att.ChangeFrom(sender, value);
                }
            }
        }

        /// <summary>
        /// update max value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateSimpleParameterMaxValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            IExtendedAttribute att = parameter.GetAttribute(_ATTRIBUTE_MAXVALUE);
            if (att != null)
            {
                int value = ps3Interpreter.GetNumericalParameterMaxValue(sMnemo);
                string toCompare = value.ToString();
                if (!toCompare.Equals(att.AsString()))
                {
                    att.ChangeFrom(sender, value);
                }
            }
        }

        /// <summary>
        /// update the range of the attribute corresponding to the parameter's value
        /// </summary>
        /// <param name="sMnemo">the sMnemo of the parameter that contains the attribute to
        /// update</param>
        /// <param name="parameter">the parameter that contains the attribute to update</param>
        /// <param name="gp">the gp which IAttribute belongs</param>
        protected virtual void UpdateSimpleParameterAttributeRange(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // Builds a range such as "+[0;500]" for a minimum of 0 and a maximum of 500. When both
            // limit attributes exist, the Value attribute must exist too.
            IExtendedAttribute attMax = parameter.GetAttribute(_ATTRIBUTE_MAXVALUE);
            IExtendedAttribute attMin = parameter.GetAttribute(_ATTRIBUTE_MINVALUE);
            IExtendedAttribute att = parameter.GetAttribute(_ATTRIBUTE_VALUE);
            if (attMax != null && attMin != null)
            {
                //string with max
                int max = ps3Interpreter.GetNumericalParameterMaxValue(sMnemo);
                string strMax = max.ToString();

                //string with min
                string strMin = ps3Interpreter.GetNumericalParameterMinValue(sMnemo).ToString();

                //string with whole range
                StringBuilder strRange = new StringBuilder();
                strRange.Append("+[");
                strRange.Append(strMin);
                strRange.Append(";");
                strRange.Append(strMax);
                strRange.Append("]");
                att.UpdateRange(strRange.ToString());
            }
        }

        /// <summary>
        /// update the range of the attribute corresponding to the parameter's value
        /// </summary>
        /// <param name="sMnemo">the sMnemo of the parameter that contains the attribute to
        /// update</param>
        /// <param name="parameter">the parameter that contains the attribute to update</param>
        /// <param name="gp">the gp which IAttribute belongs</param>
        protected virtual void UpdateMixedParameterAttributeRange(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // Without limit attributes the numeric part stays "+[0;255]". Possible values such as
            // A and B are then joined into "+{A§B}", giving "+[0;255]+{A§B}".
            IExtendedAttribute attMax = parameter.GetAttribute(_ATTRIBUTE_MAXVALUE);
            IExtendedAttribute attMin = parameter.GetAttribute(_ATTRIBUTE_MINVALUE);
            IExtendedAttribute att = parameter.GetAttribute(_ATTRIBUTE_VALUE);
            string fullRange = "+[0;255]";

            //if the mixed parameter has stricts values, the min and the max are overwritten
            if (attMax != null && attMin != null)
            {
                //string with max
                int max = ps3Interpreter.GetNumericalParameterMaxValue(sMnemo);
                string strMax = max.ToString();

                //string with min
                int min = ps3Interpreter.GetNumericalParameterMinValue(sMnemo);
                string strMin = min.ToString();

                //string with whole range
                fullRange = "+[" + strMin + ";" + strMax + "]";
            }
            //get possible values of the mixed parameter
            string allowedValues = "+{";
            Dictionary<int, string> dicoAllowedValues =
                ps3Interpreter.GetParameterPossibleValues(sMnemo);
            foreach (string value_strMeaning in dicoAllowedValues.Values)
            {
                // Once the text is longer than the opening "+{", each later entry is preceded by
                // "§". An empty dictionary gives "+{}".
                if (allowedValues.Length > 2)
                {
                    allowedValues = allowedValues + "§";
                }
                allowedValues = allowedValues + value_strMeaning;
            }
            allowedValues = allowedValues + "}";
            if (att != null)
            {
                att.UpdateRange(fullRange + allowedValues);
            }
        }

        /// <summary>
        /// update the range of the attribute corresponding to the parameter's value
        /// </summary>
        /// <param name="sMnemo">the sMnemo of the parameter that contains the attribute to
        /// update</param>
        /// <param name="parameter">the parameter that contains the attribute to update</param>
        /// <param name="gp">the gp which IAttribute belongs</param>
        protected virtual void UpdateEnumParameterAttributeRange(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            //don't update parameters concerned by DRFI validation:
            //NAME is checked with pattern
            //CGTY has extended values depending on parameter with stricts values
            if (!ignoredEnumMnemosForRangeUpdate.Contains(sMnemo))
            {

                // The enum range is only the "+{...}" list of possible value texts. It is built
                // the same way as for mixed parameters, and the RangeChanged flag is toggled after
                // it.
                IExtendedAttribute att = parameter.GetAttribute(_ATTRIBUTE_VALUE);

                //get possible values of the enum parameter
                string allowedValues = "+{";
                Dictionary<int, string> dicoAllowedValues =
                    ps3Interpreter.GetParameterPossibleValues(sMnemo);
                foreach (string value_strMeaning in dicoAllowedValues.Values)
                {
                    if (allowedValues.Length > 2)
                    {
                        allowedValues = allowedValues + "§";
                    }
                    allowedValues = allowedValues + value_strMeaning;
                }
                allowedValues = allowedValues + "}";
                if (att != null)
                {
                    att.UpdateRange(allowedValues);
                    UpdateRangeChangedAttributeStatus(parameter);
                }
            }
        }

        /// <summary>
        /// Returns null when the parameter's configuration has no interpreter. The parameter Id is
        /// used as the mnemo, and the parent must be an IConfiguration or the cast throws.
        /// </summary>
        public Dictionary<int, string> GetPossibleEnumValues(IParameter parameter)
        {
            IConfiguration config = (IConfiguration)parameter.Parent;
            string config_id = config.Id;
            struct_GP gp;
            Dictionary<int, string> possibleValues = null;


            if (dicoGpByConfId.ContainsKey(config_id))
            {
                gp = dicoGpByConfId[config_id];

                possibleValues =
                    gp.ps3Interpreter.GetParameterPossibleValues(parameter.Id);
            }
            return possibleValues;
        }
        /// <summary>
        /// Queries the type of the parameter
        /// </summary>
        protected virtual void UpdateParameterPossibleValues(
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            Ps3Interpreter.Parameter.enumType enumType = ps3Interpreter.getParameterType(sMnemo);
        }

        /// <summary>
        /// update displayed value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateParameterDisplayedValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // Enum and string types keep the attribute's own displayed text unless that text is
            // numeric, and the interpreter text is compared first. Numeric types take the
            // interpreter text whenever it differs.
            IExtendedAttribute attDispValue = parameter.GetAttribute(_ATTRIBUTE_DISPLAYED_VALUE);
            IAttribute attValue = parameter.GetAttribute(_ATTRIBUTE_VALUE);
            if (attDispValue != null)
            {
                string calculatedValue = ps3Interpreter.GetParameterDisplayedCurrentValue(sMnemo);
                if (attValue.DataType is IEnumDerivedType || attValue.DataType is StringType)
                {
                    if (!calculatedValue.Equals(attDispValue.AsDisplayedValue()))
                    {
                        string toUpdate = attValue.AsDisplayedValue();
                        
                        // For mnemos in enumMnemosWithNumericDisplay, IsNumeric is always false,
                        // so the attribute's own text is used.
                        if (IsNumeric(toUpdate,sMnemo))
                        {
                            attDispValue.ChangeFromString(sender, calculatedValue);
                        }
                        else
                        {
                            attDispValue.ChangeFromString(sender, toUpdate);
                        }
                       
                        
                    }
                    else if (sMnemo == "USB")
                    {
                        // "USB" is in enumMnemosWithNumericDisplay, so IsNumeric is false here and
                        // the attribute's own displayed text is written even when the interpreter
                        // text already matched.
                        string usbDisplayedValue = attValue.AsDisplayedValue();
                        if (IsNumeric(usbDisplayedValue,sMnemo))
                        {
                            attDispValue.ChangeFromString(sender, calculatedValue);
                        }
                        else
                        {
                            attDispValue.ChangeFromString(sender, usbDisplayedValue);
                        }
                    }
                }
                else if (!calculatedValue.Equals(attDispValue.AsString()))
                {
                    double newValue = 0;
                    // RTP1 is divided by 100 before display. Example: an interpreter text of "250"
                    // becomes "2.5". TryParse and ToString use the invariant culture, as elsewhere.
                    if (sMnemo == "RTP1" && double.TryParse(calculatedValue, NumberStyles.Number,
                                                            CultureInfo.InvariantCulture, out newValue))
                    {
                        //So databases are synchronized (for usefs too)
                        calculatedValue = (newValue / 100.0).ToString(CultureInfo.InvariantCulture);
                    }
                    attDispValue.ChangeFromString(sender, calculatedValue);
                }
            }
        }

        /// <summary>
        /// update displayed min value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateParameterDisplayedMinValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // For enum and string types the text is written without first checking whether it
            // changed. Numeric types compare first. MinValue must exist when DisplayedMinValue
            // does.
            IExtendedAttribute attDispMin = parameter.GetAttribute(_ATTRIBUTE_DISPLAYED_MINVALUE);
            IAttribute attMin = parameter.GetAttribute(_ATTRIBUTE_MINVALUE);
            if (attDispMin != null)
            {
                string calculatedValue = ps3Interpreter.GetParameterDisplayedMinValue(sMnemo);
                if (attMin.DataType is IEnumDerivedType || attMin.DataType is StringType)
                {
                    string toUpdate = attMin.AsDisplayedValue();
                    if (IsNumeric(toUpdate,sMnemo))
                    {
                        attDispMin.ChangeFromString(sender, calculatedValue);
                    }
                    else
                    {
                        attDispMin.ChangeFromString(sender, toUpdate);
                    }
                }
                else if (!calculatedValue.Equals(attDispMin.AsString()))
                {
                    attDispMin.ChangeFromString(sender, calculatedValue);
                }
            }
        }

        /// <summary>
        /// update displayed max value of a param
        /// </summary>
        /// <param name="sMnemo">the mnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">gp where the parameter belongs</param>
        protected virtual void UpdateParameterDisplayedMaxValueAttribute(
            object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // Same rules as the displayed minimum, applied to MaxValue and DisplayedMaxValue.
            IExtendedAttribute attDispMax = parameter.GetAttribute(_ATTRIBUTE_DISPLAYED_MAXVALUE);
            IAttribute attMax = parameter.GetAttribute(_ATTRIBUTE_MAXVALUE);
            if (attDispMax != null)
            {
                string calculatedValue = ps3Interpreter.GetParameterDisplayedMaxValue(sMnemo);
                if (attMax.DataType is IEnumDerivedType || attMax.DataType is StringType)
                {
                    string toUpdate = attMax.AsDisplayedValue();
                    if (IsNumeric(toUpdate,sMnemo))
                    {
                        attDispMax.ChangeFromString(sender, calculatedValue);
                    }
                    else
                    {
                        attDispMax.ChangeFromString(sender, toUpdate);
                    }
                }
                else if (!calculatedValue.Equals(attDispMax.AsString()))
                {
                    attDispMax.ChangeFromString(sender, calculatedValue);
                }
            }
        }



        /// <summary>
        /// update the unit of the parameter from physical unit to parameter manager's unit
        /// </summary>
        /// <param name="sMnemo">the sMnemo of the parameter to update</param>
        /// <param name="parameter">the parameter to update</param>
        /// <param name="gp">the gp which IAttribute belongs</param>
        protected virtual void UpdateParameterUnit(
             object sender,
            string sMnemo,
            IParameter parameter,
            Ps3Interpreter.IPs3Interpreter ps3Interpreter)
        {
            // Known unit ids are written back unchanged, and the label is set from the unit's
            // ShortLabel. An unknown unit id leaves both attributes as they are.
            IExtendedAttribute attUnitId = parameter.GetAttribute(_ATTRIBUTE_UNITID);
            IExtendedAttribute attUnitLabel = parameter.GetAttribute(_ATTRIBUTE_UNITLABEL);

            if (attUnitId != null && attUnitLabel != null)
            {
                //update unit id
                string calculatedValue = attUnitId.AsString();
                if (dicoUnitParameterById.ContainsKey(calculatedValue))
                {
                    IParameter unitParameter = dicoUnitParameterById[calculatedValue];
                    IExtendedAttribute attShortLabel = unitParameter.GetAttribute(_ATTRIBUTE_SHORTLABEL);
                    attUnitId.ChangeFromString(sender, calculatedValue);

                    //update label
                    attUnitLabel.ChangeFromString(sender, attShortLabel.AsString());
                }
            }
        }

        /// <summary>
        /// instanciate the structure of ps3 interpreter library
        /// </summary>
        protected virtual Ps3Interpreter.IPs3Interpreter InstantiatePs3Interpreter()
        {
            // A virtual factory, so a subclass can supply another IPs3Interpreter implementation.
            return new Ps3Interpreter.Ps3Interpreter(kernel);
        }

        /// <summary>
        /// Event handler called on brick releasing, close loaded librairies
        /// </summary>
        protected override void Releasing()
        {
            // Each interpreter's library is finalized before the base class releases the brick.
            foreach (struct_GP gp in dicoGpByConfId.Values)
            {
                gp.ps3Interpreter.FinalizePam();
            }
            base.Releasing();
        }
        private void NotifyToFDTSaveRequest(bool saveNow)
        {
            // Like the parameter-changed notification, this is suppressed while a model loads or
            // pretreatments run. For true it sends the XML <SaveRequest saveNow="True" />.
            if (!this.bModelIsLoading && !this.isInPretreatmentsMode)
            {
                XmlDocument notif = new XmlDocument();
                XmlElement xmlElem = notif.CreateElement("SaveRequest");
                xmlElem.SetAttribute("saveNow", saveNow.ToString());
                notif.AppendChild(xmlElem);
                this.kernel.ServicesManager.NotifyEvent("SaveRequest", notif.InnerXml);
            }
        }
        private void NotifyToFDTOnParameterChanged()
        {
            // Sends <OnParameterChanged /> once per accepted value change, after the affected
            // parameters have been rewritten.
            if (!this.bModelIsLoading && !this.isInPretreatmentsMode)
            {
                XmlDocument notif = new XmlDocument();
                XmlElement xmlElem = notif.CreateElement("OnParameterChanged");
                notif.AppendChild(xmlElem);
                this.kernel.ServicesManager.NotifyEvent("OnParameterChanged", notif.InnerXml);
            }
        }

        /// <summary>
        /// Returns the first key whose text equals the given text exactly. It returns -1 when
        /// nothing matches or the parent is not a configuration, and it throws when that
        /// configuration has no interpreter.
        /// </summary>
        public int GetNumericValueForEnumCode(string displayedVale, IParameter parameter)
        {
            int numericValue = -1;
            if (parameter.Parent is IConfiguration)
            {
                IConfiguration config = (IConfiguration)parameter.Parent;
                string config_id = config.Id;
                struct_GP gp = dicoGpByConfId[config_id];
                Dictionary<int, string> possibleEnumValues =
                    gp.ps3Interpreter.GetParameterPossibleValues(parameter.Id);

                if (possibleEnumValues.ContainsValue(displayedVale))
                {
                    foreach (KeyValuePair<int, string> keyValue in possibleEnumValues)
                    {
                        if (keyValue.Value == displayedVale)
                        {
                            return keyValue.Key;
                        }
                    }
                }
            }

            return numericValue;
        }
        /// <summary>
        /// Index 2, "RAM", is the configuration used by the factory reset and the user factory
        /// seeding, and SaveModelDatas goes through all three.
        /// </summary>
        private static readonly string[] _DEVICE_CONFIG = new string[] { "Conf0", "Conf1", "RAM" };
    }
}
