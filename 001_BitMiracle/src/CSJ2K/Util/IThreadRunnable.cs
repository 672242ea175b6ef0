/*
 * Declares a contract with a single parameterless Run method to execute.
 */
namespace CSJ2K.Util
{
	internal interface IThreadRunnable
	{
		void Run();
	}
}
