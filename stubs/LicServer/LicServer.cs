// Stand-in for the licence server, which cannot be had here. It always refuses: every check
// returns a negative result and no expiry date.
using System;

namespace LicServer
{
	public delegate int CheckLicenseDelegate(string productID, string productName, out DateTime expDate);

	public delegate void LicenseCheckedDelegate(object sender, LicenseCheckEventArgs args);

	public interface ILicServer
	{
		CheckLicenseDelegate CheckLicense(int key);
	}

	public class LicenseServer : ILicServer
	{
		private static readonly LicenseServer exemplar = new LicenseServer();

		public static ILicServer Exemplar()
		{
			return exemplar;
		}

		public CheckLicenseDelegate CheckLicense(int key)
		{
			return Refuse;
		}

		private static int Refuse(string productID, string productName, out DateTime expDate)
		{
			expDate = DateTime.MinValue;
			return -1;
		}
	}

	public class LicenseCheckEventArgs : EventArgs
	{
		public LicenseCheckEventArgs(string productName, int state, DateTime expDate)
		{
			ProductName = productName;
			State = state;
			ExpDate = expDate;
		}

		public string ProductName { get; private set; }
		public int State { get; private set; }
		public DateTime ExpDate { get; private set; }
	}
}
