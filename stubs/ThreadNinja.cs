// Stand-in for Thread Ninja: StartCoroutineAsync runs the routine off the main thread; the
// returned Task is awaited by nothing in the app but lets a caller wait for the end.
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace CielaSpike
{
    public static class ThreadNinjaMonoBehaviourExtensions
    {
        public static Task StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
        {
            return Task.Run(() =>
            {
                try { while (routine.MoveNext()) { } }
                catch (System.Exception ex) { StandIn.Engine.LogException(ex); }
            });
        }
    }
}
