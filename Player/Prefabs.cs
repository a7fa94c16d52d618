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
        public static Prefetchable Bullet;
        public static Prefetchable EnemyMissile;
        public static Prefetchable PlayerShip;
        public static ScrollingBackgroundPlane BackgroundPlane;

        public static void Register()
        {
            Resources.Register("Materials/ShipPart", new Material(Shader.Find("Standard")));
            Resources.Register("Materials/Background", new Material(Shader.Find("Standard")));
            Resources.Register("Backgrounds/Stars", Build.Prefab<ScrollingBackground>("Stars"));
            BackgroundPlane = backgroundPlane();
            Explosion = Build.Prefab<Explosion>("Explosion", "Explosion").GetComponent<Prefetchable>();
            Missile = projectile("Missile", "Projectile");
            Bullet = projectile("Bullet", "Projectile");
            EnemyMissile = projectile("EnemyMissile", "EnemyProjectile");
            PlayerShip = playerShip();
            Resources.Register("Enemies/Fighter", enemy("Fighter", false));
            Resources.Register("Enemies/Boss", enemy("Boss", true));
            enemyGroups();
            chestGroup("SilverChestGroup", CommandGroup.CommandGroupType.SilverChest);
            chestGroup("GoldChestGroup", CommandGroup.CommandGroupType.GoldChest);
            Resources.Load<PlayerShipAbilityConfig>("Config/Abilities/Bomb_Bomb").Ability = bomb();

            Resources.Load<PlayerShipConfig>("Config/PlayerShips/Phoenix").Prefab = PlayerShip;
            foreach (ShipPartConfig part in Resources.LoadAll<ShipPartConfig>("Config/ShipParts"))
            {
                part.Prefab = Build.Prefab<Prefetchable>(part.Id, part.Id);
            }
            DataPrefabs.Register();
        }

        // A projectile: a trigger box on a kinematic body in the given layer (Projectile hits enemies, EnemyProjectile the ship).
        private static Prefetchable projectile(string name, string layer)
        {
            MissileProjectile projectile = Build.Prefab<MissileProjectile>(name, name);
            projectile.OnHitExplosion = Explosion;
            body(projectile, layer, new Vector3(1, 1, 1)).isTrigger = true;
            return projectile.GetComponent<Prefetchable>();
        }

        // The layer, a box collider of that size and a kinematic Rigidbody without gravity.
        private static BoxCollider body(Component c, string layer, Vector3 size)
        {
            c.gameObject.layer = LayerMask.NameToLayer(layer);
            Rigidbody rigidbody = Build.Add<Rigidbody>(c.gameObject);
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
            BoxCollider collider = Build.Add<BoxCollider>(c.gameObject);
            collider.size = size;
            return collider;
        }

        private static Prefetchable enemy(string name, bool boss)
        {
            Enemy enemy = Build.Prefab<Enemy>(name, name);
            body(enemy, "Enemy", boss ? new Vector3(8, 2, 6) : new Vector3(4, 2, 3));
            enemy.Explosion = Explosion;
            WeaponAggregator weapons = Build.Add<WeaponAggregator>(enemy.gameObject);
            weapons.Weapons.Add(new WeaponDPSDEntry { Weapon = gun(enemy, EnemyMissile, 20, new Vector3(0, 0, -2), 2), Factor = 1 });
            enemy.IsBoss = boss;
            enemy.HealthFactor = 1;
            enemy.CreditsFactor = 1;
            enemy.DamageFactor = 1;
            return enemy.GetComponent<Prefetchable>();
        }

        // The enemy waves and bosses: command groups with a state machine for each enemy, which spawns it, flies it to
        // its place and lets it fight until it dies. The enemy block (Config/Enemies) lists them by sector.
        private static void enemyGroups()
        {
            CommandGroup wave = commandGroup("EnemyWave", CommandGroup.CommandGroupType.Default, "Fighter", new Vector3(-6, 0, 14), new Vector3(0, 0, 18), new Vector3(6, 0, 14));
            CommandGroup boss = commandGroup("BossGroup", CommandGroup.CommandGroupType.Boss, "Boss", new Vector3(0, 0, 16));
            EnemyBlockConfig block = Resources.Load<EnemyBlockConfig>("Config/Enemies/Block");
            block.EnemyBlocks.Entries[0].Groups = new List<CommandGroup> { wave };
            block.BossList.Entries[0].BossGroups = new List<CommandGroup> { boss };
            Resources.Load<EnemyGroupsConfig>("Config/Enemies/Level").EnemyBlocks[0].EnemyBlock = block;
        }

        private static CommandGroup commandGroup(string name, CommandGroup.CommandGroupType type, string enemy, params Vector3[] places)
        {
            CommandGroup group = Build.Prefab<CommandGroup>(name);
            group.Type = type;
            for (int i = 0; i < places.Length; i++)
            {
                StateMachine machine = Build.Obj<StateMachine>("StateMachine", group);
                // The first enemy spawns on activation (a boss fight sets its stored damage then).
                if (i > 0)
                {
                    machine.CommandList.Commands.Add(new WaitCmd { Duration = i * 0.5f });
                }
                machine.CommandList.Commands.Add(new SpawnCmd { PrefabReference = new WeakPrefetchableReference("enemy-" + enemy, "Enemies/" + enemy, enemy) });
                machine.CommandList.Commands.Add(new TweenToCmd { Position = places[i], Duration = 2 });
                if (type == CommandGroup.CommandGroupType.Boss)
                {
                    // The boss's share of the boss DPS goes to the weapons that its script switches on.
                    machine.CommandList.Commands.Add(new BossActionCmd { ActionType = BossActionCmd.BossActionType.ActivateWeapon, Identifier = "Gun" });
                }
                machine.CommandList.Commands.Add(new WaitCmd { Infinite = true });
            }
            Resources.Register("CommandGroups/" + name, group);
            return group;
        }

        // A flying chest: it comes in at the left of the play field, flies across its middle (where a tap on the field
        // lands) and leaves at the right; a tap on it (a ray on the Chest layer) opens the chest offer.
        private static void chestGroup(string name, CommandGroup.CommandGroupType type)
        {
            string id = name + "Chest";
            Chest chest = Build.Prefab<Chest>(id, id);
            chest.gameObject.layer = LayerMask.NameToLayer("Chest");
            Build.Add<BoxCollider>(chest.gameObject).size = new Vector3(4, 4, 4);
            CommandGroup group = Build.Prefab<CommandGroup>(name);
            group.Type = type;
            StateMachine machine = Build.Obj<StateMachine>("StateMachine", group);
            machine.CommandList.Commands.Add(new SpawnCmd { PrefabReference = new WeakPrefetchableReference(id, "Chests/" + id, id), ActivateWeapons = false });
            machine.CommandList.Commands.Add(new TweenToCmd { Position = new Vector3(-16, 0, 12) });
            machine.CommandList.Commands.Add(new TweenToCmd { Position = new Vector3(16, 0, 12), Duration = 8 });
            Resources.Register("Chests/" + id, chest.GetComponent<Prefetchable>());
            Resources.Register("CommandGroups/" + name, group);
        }

        // The bomb ability (the boss of sector 5 unlocks it): after a short delay every enemy on the field takes the
        // ship's ability value times Factor in damage.
        private static Prefetchable bomb()
        {
            Bomb_Bomb bomb = Build.Prefab<Bomb_Bomb>("Bomb_Bomb", "ability-bomb-bomb");
            Build.Add<Animation>(bomb.gameObject);
            bomb.BombPlane = Build.Obj("BombPlane", bomb);
            bomb.OnHitExplosion = Explosion;
            bomb.DamageDelay = 0.5f;
            bomb.Factor = 100;
            return bomb.GetComponent<Prefetchable>();
        }

        // The level background (Config/LevelBackgrounds): four planes that scroll past under the level.
        private static ScrollingBackgroundPlane backgroundPlane()
        {
            ScrollingBackgroundPlane plane = Build.Prefab<ScrollingBackgroundPlane>("ScrollingBackgroundPlane");
            plane.Plane1 = Build.Obj<MeshRenderer>("Plane1", plane);
            plane.Plane2 = Build.Obj<MeshRenderer>("Plane2", plane);
            plane.Plane3 = Build.Obj<MeshRenderer>("Plane3", plane);
            plane.Plane4 = Build.Obj<MeshRenderer>("Plane4", plane);
            plane.PositionPerspective = new Vector3(0, -20, 0);
            plane.MinZ = -40;
            plane.DistZ = 40;
            return plane;
        }

        // A gun in the owner's layer: a script that fires a projectile from the muzzle (facing away from the owner) every
        // few seconds, again and again.
        private static ProjectileWeapon gun(Component owner, Prefetchable projectile, float speed, Vector3 muzzle, float every)
        {
            ProjectileWeapon gun = Build.Obj<ProjectileWeapon>("Gun", owner);
            gun.Identifier = "Gun";
            gun.gameObject.layer = owner.gameObject.layer;
            gun.Projectile = projectile;
            gun.Speed = speed;
            Transform launch = Build.Obj("Muzzle", gun).transform;
            launch.localPosition = muzzle;
            launch.localRotation = Quaternion.LookRotation(muzzle, Vector3.up);
            gun.Commands.Commands.Add(new LabelCmd { Label = "fire" });
            gun.Commands.Commands.Add(new WaitCmd { Duration = every });
            gun.Commands.Commands.Add(new LaunchProjectileCmd { LaunchTransform = launch });
            gun.Commands.Commands.Add(new JumpCmd { JumpLabel = "fire" });
            return gun;
        }

        private static Prefetchable playerShip()
        {
            PlayerShip ship = Build.Prefab<PlayerShip>("PlayerShip", "PlayerShip");
            body(ship, "Player", new Vector3(4, 2, 3));
            ship.ShipPartContainer = Build.Obj("ShipPartContainer", ship).transform;
            ship.Explosion = Explosion;
            ship.missileLauncher = Build.Obj<MissileLauncher>("MissileLauncher", ship);
            ship.missileLauncher.Projectile = Missile;
            ship.missileLauncher.BoostedProjectile = Missile;
            ship.missileLauncher.ControlPoints = new List<Vector3> { new Vector3(0, 0, 2), new Vector3(0, 0, 6) };
            ship.MachineGun = gun(ship, Bullet, 60, new Vector3(0, 0, 2), 0.2f);
            return ship.GetComponent<Prefetchable>();
        }
    }
}
