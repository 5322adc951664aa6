/*
 * Exposes Ps3 parameter operations through a port by forwarding every call to the brick given at
 * construction, which also serves as the base port's brick. Consistency toggling, conversion
 * between real and displayed values, and the read-only refresh all run on that one brick.
 */
using ArchitectureLayer.Architecture;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;

namespace Ps3ParametersManager
{
	public class Ps3ParametersManagerPort : ParametersManagerPort, IPs3ParametersManagerPort
	{
		private Ps3ParametersManagerBrick ps3PmBrick;
		public Ps3ParametersManagerPort(ParametersManagerBrick myParametersManagerBrick,
			IArchitectureElement myPortOwner)
			: base(myParametersManagerBrick, myPortOwner)
		{
			// The brick passed in must be a Ps3ParametersManagerBrick; with any other type the
			// as-cast leaves this field null.
			ps3PmBrick = myParametersManagerBrick as Ps3ParametersManagerBrick;
		}

		public bool DisableConsistency()
		{
			return ps3PmBrick.DisableConsistency();
		}

		public bool EnableConsistency()
		{
			return ps3PmBrick.EnableConsistency();
		}

		public string TransformRealValueToDisplayedValue(IAttribute relatedAttribute, string realValue)
		{
			return ps3PmBrick.TransformRealValueToDisplayedValue(relatedAttribute, realValue);
		}

		public string TransformDisplayedValueToRealValue(IAttribute relatedAttribute, string displayedValue)
		{
			return ps3PmBrick.TransformDisplayedValueToRealValue(relatedAttribute, displayedValue);
		}

		public void UpdateReadOnlyPropertyOfParameters()
		{
			ps3PmBrick.UpdateReadOnlyPropertyOfParameters();
		}
	}
}
