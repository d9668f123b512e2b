/*
 * A single DTMF key press: which button, and whether the press is short or long.
 */
namespace TorririxConfigurationLib
{
	public class TorririxDtmfButtonPress
	{
		public TorririxDtmfButtonPress()
		{
		}
		
		public TorririxDtmfButtonPress(XssTelephoneEvents button, DtmfButtonPressLength length)
		{
			Button = button;
			Length = length;
		}
		public TorririxDtmfButtonPress(char key, DtmfButtonPressLength length)
		{
			// Characters that CharToTe does not know become TE_0.
			Button = TelephoneEventUtil.CharToTe(key);
			Length = length;
		}

		public DtmfButtonPressLength Length { get; set; }
		public XssTelephoneEvents Button { get; set; }

		public override bool Equals(object obj)
		{
			TorririxDtmfButtonPress other = obj as TorririxDtmfButtonPress;
			// Equal when button and length both match; null or an object of another type is never
			// equal.
			if (other != null && this.Length == other.Length && this.Button == other.Button)
				return true;
			else
				return false;
		}
	}
}
