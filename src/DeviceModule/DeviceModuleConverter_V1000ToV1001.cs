/*
 * Copies a serialized element's child markup into the target unchanged and tags it with a leading
 * XML comment.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Serialization;

using System.Xml;

namespace DeviceModule
{
   public class DeviceModuleConverter_V1000ToV1001
      : ISerializationConverter
   {
      #region ISerializationConverter Members

      public bool Convert(XmlElement sourceData,
                          XmlElement targetData)
      {
         targetData.InnerXml = sourceData.InnerXml;

         XmlComment newComment = targetData.OwnerDocument.CreateComment(
           "Converter DeviceModule V1000ToV1001");
         // If the source had no children, FirstChild is null and the comment is simply appended.
         targetData.InsertBefore(newComment, targetData.FirstChild);

         return true;
      }

      public bool Convert(XmlElement sourceData, XmlElement targetData,
                          IKernel kernel)
      {
         // Leaves both elements untouched and still reports success.
         return true;
      }

      #endregion
   }
}
