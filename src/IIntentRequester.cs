/*
 * Declares checking availability, configuring a device, counting an intent's items, and executing
 * an intent.
 */
namespace VeltaTro
{
 	public interface IIntentRequester
	{
		int Count(string intent);
		
		void Execute(string intent, string mapInfo, string device);

		void Configure(string device);

		int SExecute(string intent, string mapInfo, string device);

        bool Available();
	}
}
