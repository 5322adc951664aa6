using System.Collections.Generic;
using Ps3ParametersManager;

namespace Tests
{
   /// <summary>
   /// The PS3 brick, keeping the interpreters it creates so that tests can look into them.
   /// </summary>
   public class RecordingBrick : Ps3ParametersManagerBrick
   {
      public List<Ps3Interpreter.Ps3Interpreter> Interpreters { get; } =
         new List<Ps3Interpreter.Ps3Interpreter>();

      protected override Ps3Interpreter.IPs3Interpreter InstantiatePs3Interpreter()
      {
         var interpreter = (Ps3Interpreter.Ps3Interpreter)base.InstantiatePs3Interpreter();
         Interpreters.Add(interpreter);
         return interpreter;
      }
   }
}
