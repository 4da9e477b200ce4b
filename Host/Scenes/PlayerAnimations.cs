/*
 * Builds a tk2dSpriteAnimation library of named, frameless clips under parent. Names yields every
 * candidate name in a fixed order. Build keeps a name only when UIPlayer.AnimationNameToIdentifier
 * accepts it and its identifier is new, so the clip array holds at most one clip per identifier.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The players' animation library as blank art: one clip per animation UIPlayer knows, for field
    /// players ("player_...") and keepers ("goalie_..."), named as UIPlayer.AnimationNameToIdentifier
    /// reads clip names. The clips have no frames, so the sprite keeps its placeholder size.
    /// </summary>
    public static class PlayerAnimations
    {
        private static readonly string[] s_directions = { "n", "ne", "e", "se", "s", "sw", "w", "nw" };
        private static readonly string[] s_groups = { "idle", "run", "slide", "throw", "fall", "injured", "hold", "heading", "crouch" };

        public static tk2dSpriteAnimation Build(Transform parent)
        {
            tk2dSpriteAnimation library = SceneObjects.Create("Animations", parent).AddComponent<tk2dSpriteAnimation>();
            List<tk2dSpriteAnimationClip> clips = new List<tk2dSpriteAnimationClip>();
            // If two names map to one identifier, only the first in Names' order gets a clip;
            // names the lookup rejects get none.
            HashSet<int> ids = new HashSet<int>();
            foreach (string name in Names())
            {
                int id;
                if (UIPlayer.AnimationNameToIdentifier(name, null, out id) && ids.Add(id))
                    clips.Add(new tk2dSpriteAnimationClip { name = name });
            }
            library.clips = clips.ToArray();
            return library;
        }

        private static IEnumerable<string> Names()
        {
            // Each prefix gives 8 directions × (9 groups + 2 goal + 2 balldive + 2 sides × 5 dive
            // states) = 184 names, plus 4 jump names, so there are 376 candidates in all, for
            // example goalie_dive_ls_high_sw.
            foreach (string prefix in new string[] { "player", "goalie" })
            {
                foreach (string direction in s_directions)
                {
                    foreach (string group in s_groups)
                        yield return prefix + "_" + group + "_" + direction;
                    foreach (string subGroup in new string[] { "idle", "run" })
                        yield return prefix + "_goal_" + subGroup + "_" + direction;
                    foreach (string state in new string[] { "catch", "miss" })
                        yield return prefix + "_balldive_" + state + "_" + direction;
                    foreach (string side in new string[] { "ls", "rs" })
                    {
                        foreach (string state in new string[] { "mid", "catch", "miss", "high", "low" })
                            yield return prefix + "_dive_" + side + "_" + state + "_" + direction;
                    }
                }
                foreach (string side in new string[] { "ls", "rs" })
                {
                    // Jump names have a side and a state but no direction, for example
                    // player_jump_rs_catch.
                    yield return prefix + "_jump_" + side + "_catch";
                    yield return prefix + "_jump_" + side + "_miss";
                }
            }
        }
    }
}
