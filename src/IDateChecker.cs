/*
 * Declares checks on photo dates: counts of photos and suspicious dates, camera, system, first and
 * last dates, an XML report, and date adjustment.
 */
namespace VeltaTro
{
	public interface IDateChecker
	{
		string DateInfo{get; set;}

		bool HasSuspiciousDates{get;}
		
		int NumSuspicious {get;}

		int NumPhotos {get;}

		string CameraDate{get;}

		string SystemDate{get;}

		string FirstDate{get;}

		string LastDate{get;}

		string NewFirstDate{get; set;}

		string NewLastDate{get;}

		string GetDateInfoXml();

		void AdjustPhotoDates();

		string FileMapping {set;}

		bool BadDeviceDate(string deviceTime);
	}
}
