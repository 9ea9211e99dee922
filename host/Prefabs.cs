// The prefabs of the scene: what the game instantiates and spawns, with the components the scripts get from them.
using Mirror;
using Pathfinding;
using UnityEngine;

namespace Host
{
    public static class Prefabs
    {
        public static GameObject Player { get; private set; }

        // A ship's networked hull: its picture, its collider and the path follower that its scripts drive.
        public static void Hull(GameObject ship, float radius)
        {
            ship.AddComponent<NetworkIdentity>();
            ship.AddComponent<SpriteRenderer>();
            ship.AddComponent<CircleCollider2D>().radius = radius;
            var ai = ship.AddComponent<AILerp>();
            ai.canMove = false;
            ai.updateRotation = false;
        }

        public static void Build(CustomNetworkManager manager)
        {
            Player = EngineLoop.MakePrefab(new GameObject("Player"));
            Hull(Player, 0.05f);
            Player.AddComponent<Player>();
            Player.AddComponent<AttackSystem>();
            Player.AddComponent<PlayerMovementController>();
            Player.AddComponent<PlayerMovementController2>();
            Player.AddComponent<MapControllerNetwork>();
            Player.AddComponent<MapController>();
            Player.AddComponent<CameraController>();
            Player.AddComponent<CoordinateSystem>();
            foreach (var c in Player.GetComponents<MonoBehaviour>()) Scene.Wire(c);
            // The other players' ships are tagged "Enemy" (Player.Start retags the local one "Player"); nothing is
            // targeted yet (Target and NewTarget are set at run time).
            Player.tag = "Enemy";
            var attack = Player.GetComponent<AttackSystem>();
            attack.Target = attack.NewTarget = null;
            manager.playerPrefab = Player;
        }
    }
}
