/*
 * Performs the same pass-through migration for the extra data element: child markup copied as is,
 * then a comment node prepended.
 */
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Architecture.Serialization;

using System.Xml;

namespace DeviceModule
{
   public class ExtraDataPMConverter_V1000ToV1001 :
      ISerializationConverter
   {
      #region ISerializationConverter Members

      public bool Convert(XmlElement sourceData, XmlElement targetData)
      {
         // Assigning InnerXml discards the target's existing children before parsing the copy.
         targetData.InnerXml = sourceData.InnerXml;

         XmlComment newComment = targetData.OwnerDocument.CreateComment(
           "Converter ExtraDataParameterModelBrick V1000ToV1001");
         targetData.InsertBefore(newComment, targetData.FirstChild);

         return true;
      }

      public bool Convert(XmlElement sourceData, XmlElement targetData,
                          IKernel kernel)
      {
         // Reports success without reading or changing either element.
         return true;
      }

      #endregion
   }
}
