// Stand-in for the framework's architecture layer (kernel, elements provider, services manager,
// serialization converters), written from the calls of the brick and the converters. The real
// kernel hosts the bricks of a drive-configuration tool; this one only keeps what the host
// registers and what the bricks notify.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ArchitectureLayer.Architecture
{
   /// <summary>
   /// An element of the architecture: a brick, a device or a screen, given the kernel when it is
   /// registered.
   /// </summary>
   public interface IArchitectureElement
   {
      IKernel Kernel { get; set; }
   }

   public interface IKernel
   {
      ElementsProvider ElementsProvider { get; }

      ServicesManager ServicesManager { get; }
   }

   /// <summary>
   /// The kernel the host creates first; every registered element gets it.
   /// </summary>
   public class Kernel : IKernel
   {
      public Kernel()
      {
         ElementsProvider = new ElementsProvider(this);
         ServicesManager = new ServicesManager();
      }

      public ElementsProvider ElementsProvider { get; private set; }

      public ServicesManager ServicesManager { get; private set; }
   }

   /// <summary>
   /// Keeps the architecture elements under their full ids.
   /// </summary>
   public class ElementsProvider
   {
      private readonly IKernel kernel;
      private readonly Dictionary<string, IArchitectureElement> elements =
         new Dictionary<string, IArchitectureElement>();

      public ElementsProvider(IKernel kernel)
      {
         this.kernel = kernel;
      }

      /// <summary>
      /// Registers an element under its full id and hands it the kernel.
      /// </summary>
      public void Register(string fullId, IArchitectureElement element)
      {
         elements[fullId] = element;
         element.Kernel = kernel;
      }

      /// <summary>
      /// The element of that id, or null when there is none of that id and type.
      /// </summary>
      public T GetElement<T>(string fullId) where T : class
      {
         IArchitectureElement element;
         elements.TryGetValue(fullId, out element);
         return element as T;
      }

      public IList<T> GetElements<T>() where T : class
      {
         List<T> found = new List<T>();
         foreach (IArchitectureElement element in elements.Values)
         {
            if (element is T)
            {
               found.Add((T)element);
            }
         }
         return found;
      }
   }

   /// <summary>
   /// Receives the events the bricks notify to the host, and keeps them for it.
   /// </summary>
   public class ServicesManager
   {
      public List<string> Notifications { get; } = new List<string>();

      public void NotifyEvent(string eventName, string eventXml)
      {
         Notifications.Add(eventName + " " + eventXml);
      }
   }

   /// <summary>
   /// Paths the way the framework reads them: a relative path, with backslashes or not, is taken
   /// from the program's folder.
   /// </summary>
   public static class ProgramFolder
   {
      public static string Resolve(string path)
      {
         string localPath = path.Replace('\\', Path.DirectorySeparatorChar);
         return Path.GetFullPath(localPath, AppContext.BaseDirectory);
      }
   }
}

namespace ArchitectureLayer.Architecture.Serialization
{
   /// <summary>
   /// Upgrades saved data from one format version to the next.
   /// </summary>
   public interface ISerializationConverter
   {
      bool Convert(XmlElement sourceData, XmlElement targetData);

      bool Convert(XmlElement sourceData, XmlElement targetData, IKernel kernel);
   }
}
