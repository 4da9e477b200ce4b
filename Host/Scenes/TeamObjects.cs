using UnityEngine;

namespace Host
{
    /// <summary>
    /// The TeamManager of the menu scene (it persists into the match): its two Team objects with
    /// their TeamAI, the kit manager with a blank placeholder kit for every kit key, and the player
    /// prefab the teams instantiate.
    /// </summary>
    public static class TeamObjects
    {
        /// <summary>Kit keys the shipped teams use, plus the two the code names itself.</summary>
        private static readonly string[] s_kitKeys = { "plain", "hair_plain" };

        public static TeamManager Build(Transform parent)
        {
            GameObject go = SceneObjects.Create("TeamManager", parent);
            GameObject prefab = BuildPlayerPrefab(go.transform);
            SpriteKitManager kits = BuildSpriteKits(go.transform);

            TeamManager teamManager = go.AddComponent<TeamManager>();
            // The AI team plays (the field is a switch for testing against a standing team).
            teamManager.m_inactivateAITeam = false;
            teamManager.m_spriteKitManager = kits;
            teamManager.m_team1 = BuildTeam("Team1", go.transform, prefab);
            teamManager.m_team2 = BuildTeam("Team2", go.transform, prefab);
            return teamManager;
        }

        private static Team BuildTeam(string name, Transform parent, GameObject prefab)
        {
            GameObject go = SceneObjects.Create(name, parent);
            Team team = go.AddComponent<Team>();
            go.AddComponent<TeamAI>();
            team.m_playerParent = SceneObjects.Create("Players", go.transform);
            team.m_playerPrefab = prefab;
            return team;
        }

        /// <summary>
        /// The player: sprite, animator and renderer for UIPlayer, the shadow, dive shadow and hair
        /// sprites, the logic (Player, PlayerAI) and its collision shape. As a prefab asset it is
        /// active itself but sits under an inactive holder, so only its copies run.
        /// </summary>
        public static GameObject BuildPlayerPrefab(Transform parent)
        {
            GameObject holder = SceneObjects.Create("Prefabs", parent);
            holder.SetActive(false);
            GameObject go = SceneObjects.Create("PlayerPrefab", holder.transform);

            tk2dSprite mainSprite = go.AddComponent<tk2dSprite>();
            go.AddComponent<tk2dSpriteAnimator>();
            go.AddComponent<MeshRenderer>();

            GameObject shadow = SceneObjects.Create("Shadow", go.transform);
            tk2dSprite shadowSprite = shadow.AddComponent<tk2dSprite>();
            GameObject diveShadow = SceneObjects.Create("DiveShadow", go.transform);
            diveShadow.AddComponent<tk2dSprite>();

            GameObject hair = SceneObjects.Create("Hair", go.transform);
            tk2dSprite hairSprite = hair.AddComponent<tk2dSprite>();
            hair.AddComponent<MeshRenderer>();
            UIHair uiHair = hair.AddComponent<UIHair>();

            UIPlayer uiPlayer = go.AddComponent<UIPlayer>();
            uiPlayer.m_mainSprite = mainSprite;
            uiPlayer.m_shadowSprite = shadowSprite;
            uiPlayer.m_diveShadowSprite = diveShadow;
            uiPlayer.m_uihair = uiHair;
            uiPlayer.m_hairMainSprite = hairSprite;

            go.AddComponent<Player>();
            go.AddComponent<PlayerAI>();
            go.AddComponent<CollisionBehaviour>();
            return go;
        }

        /// <summary>One blank kit per key: a white palette, a body texture and the blank animation library.</summary>
        private static SpriteKitManager BuildSpriteKits(Transform parent)
        {
            GameObject go = SceneObjects.Create("SpriteKitManager", parent);
            SpriteKitManager manager = go.AddComponent<SpriteKitManager>();
            manager.m_kitMaterial = go.AddComponent<MeshRenderer>().material;

            tk2dSpriteAnimation animations = PlayerAnimations.Build(go.transform);
            tk2dSpriteCollectionData collection = SceneObjects.Create("Sprites", go.transform).AddComponent<tk2dSpriteCollectionData>();

            foreach (string key in s_kitKeys)
            {
                SpriteKit kit = new SpriteKit();
                kit.name = key;
                kit.m_palette = BlankTexture();
                kit.m_bodyTexture = BlankTexture();
                kit.m_animationLib = animations;
                kit.m_spriteCollection = collection;
                manager.m_spriteKits.Add(kit);
            }
            return manager;
        }

        private static Texture2D BlankTexture()
        {
            Texture2D texture = new Texture2D(16, 1, TextureFormat.RGBA32, false, true);
            Color[] pixels = new Color[16];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = Color.white;
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
