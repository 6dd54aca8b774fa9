/*
 * Platform facts: operating system flags, Android API level, and editor, touch and mobile status.
 */
namespace Talletra
{
	public interface IPlatform
	{
		bool IsAndroid { get;}
		int AndroidDeviceAPILevel { get; }
		bool IsEditor { get;}
		bool IsIOS { get;}
		bool IsWP8 { get;}
		bool IsTouchDevice { get; }
		bool IsMobile { get;}
    }
}
