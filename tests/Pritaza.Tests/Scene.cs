using StandIn;
using UnityEngine;
using Xunit;

// The engine stand-in is one static scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pritaza.Tests
{
    /// <summary>Each test starts from an empty scene and empty PlayerPrefs.</summary>
    public abstract class SceneTest
    {
        protected SceneTest()
        {
            Player.Clear();
            PlayerPrefs.DeleteAll();
        }
    }
}
