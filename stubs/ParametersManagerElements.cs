// Stand-in for the framework's valorization elements (models, configurations, parameters,
// groups), written from the brick's calls. Absent ids give null.
using System.Collections.Generic;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Valorizations.Parameters
{
   public interface IParameter
   {
      string Id { get; }

      /// <summary>
      /// The configuration the parameter belongs to.
      /// </summary>
      object Parent { get; }

      /// <summary>
      /// Whether the parameter's values are written when its model's data is saved.
      /// </summary>
      bool Persisted { get; set; }

      IExtendedAttribute GetAttribute(string attributeId);
   }

   public class Parameter : IParameter
   {
      public Parameter(string id, object parent)
      {
         Id = id;
         Parent = parent;
      }

      public string Id { get; private set; }

      public object Parent { get; private set; }

      public bool Persisted { get; set; } = true;

      public OrderedDictionary<string, IExtendedAttribute> Attributes { get; } =
         new OrderedDictionary<string, IExtendedAttribute>();

      public IExtendedAttribute GetAttribute(string attributeId)
      {
         return Attributes.GetValueOrDefault(attributeId);
      }
   }
}

namespace ParametersManager.Valorizations.Configurations
{
   public interface IConfiguration
   {
      string Id { get; }

      IConfiguration GetSubConfiguration(string configurationId);

      IParameter GetParameter(string parameterId);

      IList<IParameter> GetParameters();

      /// <summary>
      /// An attribute of the configuration itself.
      /// </summary>
      IExtendedAttribute GetAttribute(string attributeId);
   }

   public class Configuration : IConfiguration
   {
      public Configuration(string id)
      {
         Id = id;
      }

      public string Id { get; private set; }

      public OrderedDictionary<string, IExtendedAttribute> Attributes { get; } =
         new OrderedDictionary<string, IExtendedAttribute>();

      public OrderedDictionary<string, IParameter> Parameters { get; } =
         new OrderedDictionary<string, IParameter>();

      public OrderedDictionary<string, Configuration> SubConfigurations { get; } =
         new OrderedDictionary<string, Configuration>();

      public IConfiguration GetSubConfiguration(string configurationId)
      {
         return SubConfigurations.GetValueOrDefault(configurationId);
      }

      public IParameter GetParameter(string parameterId)
      {
         return Parameters.GetValueOrDefault(parameterId);
      }

      public IList<IParameter> GetParameters()
      {
         return new List<IParameter>(Parameters.Values);
      }

      public IExtendedAttribute GetAttribute(string attributeId)
      {
         return Attributes.GetValueOrDefault(attributeId);
      }
   }
}

namespace ParametersManager.Valorizations.Groups
{
   public interface IGroup
   {
      IList<IParameter> GetParameters();

      IList<IGroup> GetSubgroups();
   }

   /// <summary>
   /// A named set of parameters of the model's configurations, with sub-groups.
   /// </summary>
   public class Group : IGroup
   {
      public List<IParameter> Parameters { get; } = new List<IParameter>();

      public List<IGroup> Subgroups { get; } = new List<IGroup>();

      public IList<IParameter> GetParameters()
      {
         return Parameters;
      }

      public IList<IGroup> GetSubgroups()
      {
         return Subgroups;
      }
   }
}

namespace ParametersManager.Valorizations.Model
{
   public interface IModel
   {
      IConfiguration GetConfiguration(string configurationId);

      IList<IConfiguration> GetConfigurations();

      IGroup GetGroup(string groupId);
   }

   public class Model : IModel
   {
      public Model(string id)
      {
         Id = id;
      }

      public string Id { get; private set; }

      public OrderedDictionary<string, Configuration> Configurations { get; } =
         new OrderedDictionary<string, Configuration>();

      public Dictionary<string, Group> Groups { get; } = new Dictionary<string, Group>();

      public IConfiguration GetConfiguration(string configurationId)
      {
         return Configurations.GetValueOrDefault(configurationId);
      }

      public IList<IConfiguration> GetConfigurations()
      {
         return new List<IConfiguration>(Configurations.Values);
      }

      public IGroup GetGroup(string groupId)
      {
         return Groups.GetValueOrDefault(groupId);
      }
   }
}
