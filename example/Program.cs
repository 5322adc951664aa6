/*
 * Parses the arguments into an optional data file, an optional save file and a list of edits, then
 * drives a started Host through them in a fixed order. Every edit is applied before the table is
 * printed, so the table and the dataset state show the edited values, and the save is written
 * before the brick is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace Example
{
   /// <summary>
   /// Starts the PS3 parameters manager brick as the host does, applies the MNEMO=text edits
   /// given, prints the RAM parameters and what the host was told, then releases the brick.
   /// Options: --data FILE loads saved data with the model, --save FILE writes the saved data.
   /// </summary>
   public static class Program
   {
      public static int Main(string[] args)
      {
         string dataFile = null;
         string saveFile = null;
         List<string> edits = new List<string>();
         for (int i = 0; i < args.Length; i++)
         {
            // An option given as the last argument has no value, so it falls through to the '='
            // test and ends in the usage message with exit code 2.
            if (args[i] == "--data" && i + 1 < args.Length)
            {
               dataFile = args[++i];
            }
            else if (args[i] == "--save" && i + 1 < args.Length)
            {
               saveFile = args[++i];
            }
            else if (args[i].Contains('='))
            {
               edits.Add(args[i]);
            }
            else
            {
               Console.Error.WriteLine("usage: Example [--data FILE] [--save FILE] [MNEMO=text ...]");
               return 2;
            }
         }

         // The whole data file is read as one string and passed as the saved-data buffer; without
         // --data, null reaches LoadDeviceModel, which then passes no buffers.
         Host host = Host.Start(dataFile == null ? null : File.ReadAllText(dataFile));
         foreach (string edit in edits)
         {
            // A count of 2 keeps any later '=' in the text: "SPD=1=2" gives mnemo "SPD" and text
            // "1=2".
            string[] mnemoAndText = edit.Split('=', 2);
            // The mnemo is looked up first, so Edit is only called when a Value attribute exists.
            string result = host.Ram(mnemoAndText[0], "Value") == null ? "no such RAM parameter" :
               host.Edit(mnemoAndText[0], mnemoAndText[1]) ? "applied" : "refused";
            Console.WriteLine("edit " + edit + ": " + result);
         }

         Console.WriteLine();
         // The header uses the same format as the rows so the columns line up: a negative width
         // pads on the right, a positive one on the left.
         Console.WriteLine("{0,-6}{1,8}{2,10}  {3,-16}{4}", "mnemo", "Value", "Displayed", "range",
                           "ModifiedFS");
         foreach (IParameter parameter in host.Brick.GetModel("DeviceParameters")
                     .GetConfiguration("RAM").GetParameters())
         {
            IAttribute value = parameter.GetAttribute("Value");
            Console.WriteLine("{0,-6}{1,8}{2,10}  {3,-16}{4}", parameter.Id, value.AsString(),
                              parameter.GetAttribute("DisplayedValue").AsString(), value.Range,
                              value.GetProperty("ModifiedFS").AsString());
         }
         Console.WriteLine();
         Console.WriteLine("dataset state: " + host.DataSetState.AsString());
         foreach (string notification in host.Kernel.ServicesManager.Notifications)
         {
            Console.WriteLine("host notified: " + notification);
         }

         // The save comes after the edits, so the file holds the edited values.
         if (saveFile != null)
         {
            File.WriteAllText(saveFile, host.Brick.SaveModelDatas("DeviceParameters"));
            Console.WriteLine("saved to " + saveFile);
         }
         host.Brick.Release();
         return 0;
      }
   }
}
