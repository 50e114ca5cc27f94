// Stand-in for the polygon streaming SDK's controller (no registry serves it): not its code. It holds the options
// the program sets; no mesh is streamed here.
using System;

namespace PolygonStreaming
{
    [Serializable]
    public class StreamControllerInitOptions
    {
        /// <summary>How many triangles the streamed models may show at once.</summary>
        public int TriangleBudget;
    }

    [Serializable]
    public class StreamController
    {
        public StreamControllerInitOptions streamControllerInitOptions = new StreamControllerInitOptions();
    }
}
