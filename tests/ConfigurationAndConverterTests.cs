/*
 * Checks that a Host configured from its configuration file gives the brick a PS3 parameters
 * manager port and, once the device model is loaded, exactly one interpreter whose PAM file path
 * comes from that configuration, while a Ps3PamDll element without attributes is refused by schema
 * validation. Two converters are then checked to replace a target's children with their note
 * comment followed by the source's content.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using ArchitectureLayer.Architecture.Serialization;
using DeviceModule;
using Example;
using Ps3ParametersManager;
using Xunit;

namespace Tests
{
   public class ConfigurationAndConverterTests
   {
      [Fact]
      public void Configure_ValidDocumentKeepsPamFileAndGivesPs3Port_SchemaBreakerIsRefused()
      {
         var brick = new RecordingBrick();
         var host = new Host(brick);
         host.Configure(Host.ReadXml(Host.ConfigurationFile));
         Assert.IsType<Ps3ParametersManagerPort>(brick.parameterManagerPort);
         // The interpreter list is only checked after the model is loaded with a null argument.
         host.LoadDeviceModel(null);
         Assert.Equal(@"data\Ps3Parameters.xml", Assert.Single(brick.Interpreters).PamFilePath);

         var schemaBreaker = new XmlDocument();
         schemaBreaker.LoadXml("<Ps3ParametersManager><Ps3PamDll/></Ps3ParametersManager>");
         // A fresh Host, not the configured one, receives the broken document.
         Assert.ThrowsAny<XmlSchemaException>(() => new Host().Configure(schemaBreaker));
      }

      [Theory]
      [InlineData(typeof(DeviceModuleConverter_V1000ToV1001),
                  "Converter DeviceModule V1000ToV1001")]
      [InlineData(typeof(ExtraDataPMConverter_V1000ToV1001),
                  "Converter ExtraDataParameterModelBrick V1000ToV1001")]
      public void Convert_TargetHoldsSourceContentAfterTheNote(Type converterType, string note)
      {
         var document = new XmlDocument();
         document.LoadXml("<Data><Source><A x=\"1\" />text</Source><Target><Old /></Target>" +
                          "<Empty /></Data>");
         var converter = (ISerializationConverter)Activator.CreateInstance(converterType);
         var target = (XmlElement)document.SelectSingleNode("/Data/Target");

         Assert.True(converter.Convert((XmlElement)document.SelectSingleNode("/Data/Source"),
                                       target));
         // The old child of Target is gone; the note comes first, then both the element and the
         // text node of Source.
         Assert.Equal("<!--" + note + "--><A x=\"1\" />text", target.InnerXml);

         // Converting an empty element leaves only the note, so a second run replaces the earlier
         // result instead of adding to it.
         Assert.True(converter.Convert((XmlElement)document.SelectSingleNode("/Data/Empty"),
                                       target));
         Assert.Equal("<!--" + note + "-->", target.InnerXml);
      }
   }
}
