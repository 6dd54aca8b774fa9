/*
 * Defines the signature for easing functions that take time, start value, change and duration.
 */
namespace Talletra
{
	public delegate float EaseDelegate(float t, float b, float c, float d);
}
