// Stand-in for the framework's parameters-manager brick, its port and its element copier,
// written from the calls of the PS3 brick and of the host. Models and saved data are read from
// and written to this stand-in's own plain XML (see the README).
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ArchitectureLayer.Architecture;
using ParametersManager.Descriptors.DataTypes;
using ParametersManager.Descriptors.DataTypes.Enums;
using ParametersManager.Descriptors.DataTypes.Mixed;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Attributes.Enum;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Architecture
{
   public interface IParametersManagerPort
   {
      IModel GetModel(string modelId);

      /// <summary>
      /// The attribute at a path such as "MDL#m|CFG#c|CFG#sub|PRM#p|ATB#a" (an ATB right after a
      /// CFG is the configuration's own attribute), or null when a part is missing.
      /// </summary>
      IAttribute GetAttribute(string attributePath);
   }

   public class ParametersManagerPort : IParametersManagerPort
   {
      private readonly ParametersManagerBrick brick;

      /// <summary>
      /// The port answers for the brick's models; its owner is only named.
      /// </summary>
      public ParametersManagerPort(ParametersManagerBrick parametersManagerBrick,
                                   IArchitectureElement portOwner)
      {
         brick = parametersManagerBrick;
      }

      public IModel GetModel(string modelId)
      {
         return brick.GetModel(modelId);
      }

      public IAttribute GetAttribute(string attributePath)
      {
         object element = null;
         foreach (string part in attributePath.Split('|'))
         {
            string id = part.Substring(4);
            switch (part.Substring(0, 4))
            {
               case "MDL#":
                  element = GetModel(id);
                  break;
               case "CFG#":
                  element = element is IModel ? ((IModel)element).GetConfiguration(id) :
                     ((IConfiguration)element).GetSubConfiguration(id);
                  break;
               case "PRM#":
                  element = ((IConfiguration)element).GetParameter(id);
                  break;
               case "ATB#":
                  element = element is IParameter ? ((IParameter)element).GetAttribute(id) :
                     ((IConfiguration)element).GetAttribute(id);
                  break;
            }
            if (element == null)
            {
               return null;
            }
         }
         return element as IAttribute;
      }
   }

   /// <summary>
   /// Keeps the models of a device, loads them with their saved data and saves that data.
   /// </summary>
   public class ParametersManagerBrick : IArchitectureElement
   {
      /// <summary>
      /// Schemas the configuration must pass; a relative path is taken from the program's folder.
      /// </summary>
      protected List<string> configSchemas = new List<string>();

      protected IKernel kernel;

      public IParametersManagerPort parameterManagerPort;

      private readonly Dictionary<string, Model> models = new Dictionary<string, Model>();

      public IKernel Kernel
      {
         get { return kernel; }
         set { kernel = value; }
      }

      public IModel GetModel(string modelId)
      {
         return models.GetValueOrDefault(modelId);
      }

      /// <summary>
      /// Validates the configuration against the schemas, then loads it; a document that breaks
      /// a schema throws an XmlSchemaException.
      /// </summary>
      public void LoadConfiguration(XmlDocument configDocument)
      {
         if (configSchemas.Count > 0)
         {
            foreach (string schema in configSchemas)
            {
               configDocument.Schemas.Add(null, ProgramFolder.Resolve(schema));
            }
            configDocument.Validate((sender, e) => throw e.Exception);
         }
         DoLoadConfiguration(configDocument);
      }

      protected virtual void DoLoadConfiguration(XmlDocument configDocument)
      {
         parameterManagerPort = new ParametersManagerPort(this, this);
      }

      public virtual void LoadModelsFromFiles(IList<string> modelFilePaths,
                                              IList<string> modelDataBuffers)
      {
         foreach (string modelFilePath in modelFilePaths)
         {
            AddModels(File.ReadAllText(ProgramFolder.Resolve(modelFilePath)));
         }
         if (modelDataBuffers != null)
         {
            foreach (string modelDataBuffer in modelDataBuffers)
            {
               ApplyDataBuffer(modelDataBuffer);
            }
         }
      }

      public virtual void LoadModelFromResource(string modelBuffer, string modelDataBuffer)
      {
         AddModels(modelBuffer);
         ApplyDataBuffer(modelDataBuffer);
      }

      /// <summary>
      /// Loads the model file of a module: the path is taken from the module's folder, which is
      /// named by its id under the program's folder.
      /// </summary>
      public virtual void LoadModelFromResource(string moduleId, string modelBufferFilePath,
                                                string modelDataBuffer)
      {
         AddModels(File.ReadAllText(
            ProgramFolder.Resolve(Path.Combine(moduleId, modelBufferFilePath))));
         ApplyDataBuffer(modelDataBuffer);
      }

      /// <summary>
      /// The values of the model's persisted parameters, as a data buffer.
      /// </summary>
      public virtual string SaveModelDatas(string modelId)
      {
         Model model = models.GetValueOrDefault(modelId);
         if (model == null)
         {
            return null;
         }
         XmlDocument document = new XmlDocument();
         XmlElement dataElement = document.CreateElement("ModelData");
         dataElement.SetAttribute("model", modelId);
         document.AppendChild(dataElement);
         foreach (Configuration configuration in model.Configurations.Values)
         {
            SaveConfigurationDatas(dataElement, configuration, configuration.Id);
         }
         return document.OuterXml;
      }

      /// <summary>
      /// Loads a data buffer into the models already loaded.
      /// </summary>
      public void LoadData(string modelDataBuffer)
      {
         LoadingData(ReadXml(modelDataBuffer));
      }

      /// <summary>
      /// Applies the values of a data buffer to the models.
      /// </summary>
      protected virtual void LoadingData(XmlElement dataElement)
      {
         ApplyData(dataElement);
      }

      public void Release()
      {
         Releasing();
      }

      protected virtual void Releasing()
      {
         models.Clear();
      }

      private static XmlElement ReadXml(string xml)
      {
         XmlDocument document = new XmlDocument();
         document.LoadXml(xml);
         return document.DocumentElement;
      }

      private static IConfiguration FindConfiguration(IModel model, string configurationPath)
      {
         string[] ids = configurationPath.Split('|');
         IConfiguration configuration = model.GetConfiguration(ids[0]);
         for (int i = 1; i < ids.Length && configuration != null; i++)
         {
            configuration = configuration.GetSubConfiguration(ids[i]);
         }
         return configuration;
      }

      /// <summary>
      /// Applies the data buffer's values; the model load calls do it themselves, without
      /// LoadingData.
      /// </summary>
      private void ApplyDataBuffer(string modelDataBuffer)
      {
         if (!string.IsNullOrEmpty(modelDataBuffer))
         {
            ApplyData(ReadXml(modelDataBuffer));
         }
      }

      private void ApplyData(XmlElement dataElement)
      {
         Model model = models.GetValueOrDefault(dataElement.GetAttribute("model"));
         if (model == null)
         {
            return;
         }
         foreach (XmlElement parameterElement in dataElement.SelectNodes("Parameter"))
         {
            IConfiguration configuration =
               FindConfiguration(model, parameterElement.GetAttribute("configuration"));
            IParameter parameter = configuration == null ? null :
               configuration.GetParameter(parameterElement.GetAttribute("id"));
            if (parameter == null)
            {
               continue;
            }
            foreach (XmlElement attributeElement in parameterElement.SelectNodes("Attribute"))
            {
               IAttribute attribute = parameter.GetAttribute(attributeElement.GetAttribute("id"));
               if (attribute != null)
               {
                  attribute.ChangeFromString(this, attributeElement.GetAttribute("value"));
               }
            }
         }
      }

      /// <summary>
      /// Reads the models of a model file: its root is a Model, or holds several.
      /// </summary>
      private void AddModels(string modelBuffer)
      {
         foreach (XmlElement modelElement in ReadXml(modelBuffer).SelectNodes("self::Model|Model"))
         {
            Model model = new Model(modelElement.GetAttribute("id"));
            foreach (XmlElement configurationElement in modelElement.SelectNodes("Configuration"))
            {
               Configuration configuration = ReadConfiguration(configurationElement);
               model.Configurations.Add(configuration.Id, configuration);
            }
            foreach (XmlElement groupElement in modelElement.SelectNodes("Group"))
            {
               model.Groups.Add(groupElement.GetAttribute("id"), ReadGroup(groupElement, model));
            }
            models[model.Id] = model;
         }
      }

      private static Configuration ReadConfiguration(XmlElement configurationElement)
      {
         Configuration configuration = new Configuration(configurationElement.GetAttribute("id"));
         ReadAttributes(configurationElement, configuration, configuration.Attributes);
         foreach (XmlElement parameterElement in configurationElement.SelectNodes("Parameter"))
         {
            Parameter parameter = new Parameter(parameterElement.GetAttribute("id"), configuration);
            parameter.Persisted = parameterElement.GetAttribute("persisted") != "false";
            ReadAttributes(parameterElement, parameter, parameter.Attributes);
            configuration.Parameters.Add(parameter.Id, parameter);
         }
         foreach (XmlElement subElement in configurationElement.SelectNodes("Configuration"))
         {
            Configuration subConfiguration = ReadConfiguration(subElement);
            configuration.SubConfigurations.Add(subConfiguration.Id, subConfiguration);
         }
         return configuration;
      }

      /// <summary>
      /// Reads each Attribute element: its id, type (String when absent), labels ("code:label|..."
      /// making a number mixed), space-separated boolean properties and value.
      /// </summary>
      private static void ReadAttributes(XmlElement element, object parent,
                                         OrderedDictionary<string, IExtendedAttribute> attributes)
      {
         foreach (XmlElement attributeElement in element.SelectNodes("Attribute"))
         {
            string labels = attributeElement.GetAttribute("labels");
            DataType mixedType = labels.Length == 0 ? null : new MixedType(labels);
            BaseAttribute attribute;
            switch (attributeElement.GetAttribute("type"))
            {
               case "Boolean":
                  attribute = new BooleanAttribute(parent);
                  break;
               case "Int16":
                  attribute = new Int16Attribute(parent, mixedType);
                  break;
               case "Int32":
                  attribute = new Int32Attribute(parent, mixedType);
                  break;
               case "UInt16":
                  attribute = new UInt16Attribute(parent, mixedType);
                  break;
               case "UInt32":
                  attribute = new UInt32Attribute(parent, mixedType);
                  break;
               case "Enum":
                  attribute = new UInt16EnumAttribute(parent, new EnumType(labels));
                  break;
               default:
                  attribute = new StringAttribute(parent);
                  break;
            }
            foreach (string property in attributeElement.GetAttribute("properties").Split(' ',
                        System.StringSplitOptions.RemoveEmptyEntries))
            {
               attribute.AddProperty(property);
            }
            if (attributeElement.HasAttribute("value"))
            {
               attribute.ChangeFromString(null, attributeElement.GetAttribute("value"));
            }
            attributes.Add(attributeElement.GetAttribute("id"), attribute);
         }
      }

      private static Group ReadGroup(XmlElement groupElement, IModel model)
      {
         Group group = new Group();
         foreach (XmlElement memberElement in groupElement.SelectNodes("Member"))
         {
            group.Parameters.Add(FindConfiguration(model, memberElement.GetAttribute(
               "configuration")).GetParameter(memberElement.GetAttribute("parameter")));
         }
         foreach (XmlElement subElement in groupElement.SelectNodes("Group"))
         {
            group.Subgroups.Add(ReadGroup(subElement, model));
         }
         return group;
      }

      private void SaveConfigurationDatas(XmlElement dataElement, Configuration configuration,
                                          string configurationPath)
      {
         foreach (Parameter parameter in configuration.Parameters.Values)
         {
            if (!parameter.Persisted)
            {
               continue;
            }
            XmlElement parameterElement = dataElement.OwnerDocument.CreateElement("Parameter");
            parameterElement.SetAttribute("configuration", configurationPath);
            parameterElement.SetAttribute("id", parameter.Id);
            foreach (KeyValuePair<string, IExtendedAttribute> attribute in parameter.Attributes)
            {
               XmlElement attributeElement = dataElement.OwnerDocument.CreateElement("Attribute");
               attributeElement.SetAttribute("id", attribute.Key);
               attributeElement.SetAttribute("value", attribute.Value.AsString());
               parameterElement.AppendChild(attributeElement);
            }
            dataElement.AppendChild(parameterElement);
         }
         foreach (Configuration subConfiguration in configuration.SubConfigurations.Values)
         {
            SaveConfigurationDatas(dataElement, subConfiguration,
                                   configurationPath + "|" + subConfiguration.Id);
         }
      }
   }
}

namespace ParametersManager.Tools
{
   /// <summary>
   /// Copies the values of named attributes from one parameter to another.
   /// </summary>
   public class ParametersManagerElementCopier
   {
      private readonly List<KeyValuePair<string, string>> attributesToCopy =
         new List<KeyValuePair<string, string>>();

      public void Reset()
      {
         attributesToCopy.Clear();
      }

      public void AddAttributeToCopy(string sourceAttributeId, string targetAttributeId)
      {
         attributesToCopy.Add(new KeyValuePair<string, string>(sourceAttributeId,
                                                               targetAttributeId));
      }

      public void CopyParameter(IParameter sourceParameter, IParameter targetParameter)
      {
         foreach (KeyValuePair<string, string> attributeIds in attributesToCopy)
         {
            IAttribute source = sourceParameter.GetAttribute(attributeIds.Key);
            IAttribute target = targetParameter.GetAttribute(attributeIds.Value);
            if (source != null && target != null)
            {
               target.ChangeFrom(this, source.AsObject());
            }
         }
      }
   }
}
