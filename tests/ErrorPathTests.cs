/*
 * Checks that a missing file, a file that is not a library file, or no file at all still passes
 * Configure, but makes LoadDeviceModel throw InvalidDataException.
 */
using System.IO;
using System.Linq;
using System.Xml;
using DD.FM.Architecture;
using Example;
using Xunit;

namespace Tests
{
   public class ErrorPathTests
   {
      [Theory]
      [InlineData("<Ps3ParametersManager><Ps3PamDll file=\"data\\missing.xml\" />" +
                  "</Ps3ParametersManager>")]
      [InlineData("<Ps3ParametersManager><Ps3PamDll file=\"data\\Topology.xml\" />" +
                  "</Ps3ParametersManager>")]
      [InlineData("<Ps3ParametersManager />")]
      public void UnusableLibraryFile_ShowsMessageAndThrowsInvalidData(string configuration)
      {
         var host = new Host();
         var document = new XmlDocument();
         document.LoadXml(configuration);
         host.Configure(document);

         Assert.Throws<InvalidDataException>(() => host.LoadDeviceModel(null));

         // The drive's function manager must hold exactly one message, the invalid-library-file
         // error.
         Assert.StartsWith("Error Invalid File: Not a valid Library file",
                           ((FunctionManager)host.Drive.functionManager).Messages.Single());
      }
   }
}
