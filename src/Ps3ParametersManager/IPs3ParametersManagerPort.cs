/*
 * Extends the parameters manager port with consistency switches, attribute-aware conversion
 * between real and displayed string values, and a refresh of parameters' read-only flags.
 */
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace Ps3ParametersManager
{
   public interface IPs3ParametersManagerPort : IParametersManagerPort
   {
      bool DisableConsistency();

      bool EnableConsistency();

      string TransformRealValueToDisplayedValue(IAttribute relatedAttribute,
                                                string realValue);

      /// <summary>
      /// Takes the same attribute argument as the real-to-displayed transform above.
      /// </summary>
      string TransformDisplayedValueToRealValue(IAttribute relatedAttribute,
                                                string displayedValue);

      void UpdateReadOnlyPropertyOfParameters();
   }
}
