/*
 * Checks Loader's staged activation. A root holding three active children starts inactive, and the
 * Loader is given that root and one object to activate last. After the first frame two children
 * are active, after the second the third one, and after the third frame the last object.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoaderTests : EngineTest
    {
        [Fact]
        public void HidesTheChildrenThenActivatesOnePerFrameThenTheLastOnes()
        {
            GameObject[] children = new GameObject[3];
            GameObject last = null;
            EngineLoop.Build(() =>
            {
                GameObject root = new GameObject("Root");
                for (int i = 0; i < children.Length; i++)
                {
                    children[i] = new GameObject("Child" + i);
                    children[i].transform.SetParent(root.transform);
                }
                root.SetActive(false);
                last = new GameObject("Last");
                last.SetActive(false);
                Loader loader = new GameObject("Loader").AddComponent<Loader>();
                loader.m_root = root.transform;
                loader.m_lastActivate = new GameObject[] { last };
            });

            EngineLoop.RunFrame();
            Assert.True(children[0].activeInHierarchy);
            Assert.True(children[1].activeInHierarchy);
            // The third child was created active, so activeSelf false here means the Loader turned
            // it off itself.
            Assert.False(children[2].activeSelf);
            EngineLoop.RunFrame();
            Assert.True(children[2].activeInHierarchy);
            Assert.False(last.activeSelf);
            EngineLoop.RunFrame();
            Assert.True(last.activeSelf);
        }
    }
}
