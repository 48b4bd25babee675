/*
 * Parameterless worker delegate, the form taken by IThreadingModel.CreateThread.
 */
namespace Tobii.EyeX.Client
{
    public delegate void ThreadWorker();
}
