// The game's object prefabs (ship, projectiles, explosions, ...), built in code, and the references from the config
// assets to them, which the asset files (JSON) cannot hold. Art is left blank.
using System.Collections.Generic;
using aldetor;
using aldetor.config;
using aldetor.statemachine;
using UnityEngine;

namespace Player
{
    public static class Prefabs
    {
        public static Prefetchable Explosion;
        public static Prefetchable Missile;
        public static Prefetchable PlayerShip;

        public static void Register()
        {
            Resources.Register("Materials/ShipPart", new Material(Shader.Find("Standard")));
            Explosion = Build.Prefab<Explosion>("Explosion", "Explosion").GetComponent<Prefetchable>();
            Missile = Build.Prefab<MissileProjectile>("Missile", "Missile").GetComponent<Prefetchable>();
            Missile.GetComponent<MissileProjectile>().OnHitExplosion = Explosion;
            PlayerShip = playerShip();
            Resources.Register("Enemies/Fighter", enemy("Fighter", false));
            Resources.Register("Enemies/Boss", enemy("Boss", true));
            enemyGroups();

            Resources.Load<PlayerShipConfig>("Config/PlayerShips/Phoenix").Prefab = PlayerShip;
            foreach (ShipPartConfig part in Resources.LoadAll<ShipPartConfig>("Config/ShipParts"))
            {
                part.Prefab = Build.Prefab<Prefetchable>(part.Id, part.Id);
            }
        }

        private static Prefetchable enemy(string name, bool boss)
        {
            Enemy enemy = Build.Prefab<Enemy>(name, name);
            enemy.gameObject.AddComponent<BoxCollider>();
            enemy.Explosion = Explosion;
            enemy.IsBoss = boss;
            enemy.HealthFactor = 1;
            enemy.CreditsFactor = 1;
            enemy.DamageFactor = 1;
            return enemy.GetComponent<Prefetchable>();
        }

        // The enemy waves and bosses: command groups whose state machines spawn an enemy, fly it in and let it fight
        // until it dies. The enemy block (Config/Enemies) lists them by sector.
        private static void enemyGroups()
        {
            CommandGroup wave = commandGroup("EnemyWave", CommandGroup.CommandGroupType.Default, "Fighter", 3);
            CommandGroup boss = commandGroup("BossGroup", CommandGroup.CommandGroupType.Boss, "Boss", 1);
            EnemyBlockConfig block = Resources.Load<EnemyBlockConfig>("Config/Enemies/Block");
            block.EnemyBlocks.Entries[0].Groups.Add(wave);
            block.BossList.Entries[0].BossGroups = new List<CommandGroup> { boss };
            Resources.Load<EnemyGroupsConfig>("Config/Enemies/Level").EnemyBlocks[0].EnemyBlock = block;
        }

        private static CommandGroup commandGroup(string name, CommandGroup.CommandGroupType type, string enemy, int count)
        {
            CommandGroup group = Build.Prefab<CommandGroup>(name);
            group.Type = type;
            StateMachine machine = Build.Obj<StateMachine>("StateMachine", group);
            machine.Repeat = true;
            machine.RepeatCount = count;
            machine.RepeatDelay = 1;
            machine.CommandList.Commands.Add(new SpawnCmd { PrefabReference = new WeakPrefetchableReference("enemy-" + enemy, "Enemies/" + enemy, enemy) });
            machine.CommandList.Commands.Add(new TweenToCmd { Position = new Vector3(0, 0, 12), Duration = 2 });
            machine.CommandList.Commands.Add(new WaitCmd { Infinite = true });
            Resources.Register("CommandGroups/" + name, group);
            return group;
        }

        private static Prefetchable playerShip()
        {
            PlayerShip ship = Build.Prefab<PlayerShip>("PlayerShip", "PlayerShip");
            ship.ShipPartContainer = Build.Obj("ShipPartContainer", ship).transform;
            ship.Explosion = Explosion;
            ship.missileLauncher = Build.Obj<MissileLauncher>("MissileLauncher", ship);
            ship.missileLauncher.Projectile = Missile;
            ship.missileLauncher.BoostedProjectile = Missile;
            ship.missileLauncher.ControlPoints = new List<Vector3> { new Vector3(0, 0, 2), new Vector3(0, 0, 6) };
            ProjectileWeapon gun = Build.Obj<ProjectileWeapon>("MachineGun", ship);
            gun.Projectile = Missile;
            gun.Speed = 40;
            ship.MachineGun = gun;
            return ship.GetComponent<Prefetchable>();
        }
    }
}
