/*
 * Declares DestructorDelegate, a parameterless callback type that returns nothing.
 */
namespace DualConnector
{
	public delegate void DestructorDelegate();
}
