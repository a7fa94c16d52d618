// The game's object prefabs (ship, projectiles, explosions, ...), built in code, and the references from the config
// assets to them, which the asset files (JSON) cannot hold. Art is left blank.
using System.Collections.Generic;
using aldetor;
using aldetor.conditions;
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
            foreach (PlayerShipAbilityConfig ability in Resources.LoadAll<PlayerShipAbilityConfig>("Config/Abilities"))
            {
                ability.Ability = abilityPrefab(ability.Type, ability.Id);
            }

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

        // Each ability of the data gets the object of its behaviour class; where a type has no class of its own name, the
        // class that does its kind of work (the laser beam: Laser_1, the gatling: Projectile_GattlingGun, the
        // drones: Laser_LaserDrones, the deflect shield: PlayerTimeShield, which the deflect boosts time).
        private static Prefetchable abilityPrefab(ShipAbilityType type, string id)
        {
            switch (type)
            {
                case ShipAbilityType.Bomb_Bomb: return bomb(id);
                case ShipAbilityType.Bomb_Burst: return burst(id);
                case ShipAbilityType.Laser_Beam: return laserBeam(id);
                case ShipAbilityType.Laser_Drones: return drones(id);
                case ShipAbilityType.Laser_Gatling: return gatling(id);
                case ShipAbilityType.Laser_IonStorm: return ionStorm(id);
                case ShipAbilityType.Shield_Deflect: return deflect(id);
            }
            return null;
        }

        // The bomb ability (the boss of sector 5 unlocks it): after a short delay every enemy on the field takes the
        // ship's ability value times Factor in damage.
        private static Prefetchable bomb(string id)
        {
            Bomb_Bomb bomb = Build.Prefab<Bomb_Bomb>("Bomb_Bomb", id);
            Build.Add<Animation>(bomb.gameObject);
            bomb.BombPlane = Build.Obj("BombPlane", bomb);
            bomb.OnHitExplosion = Explosion;
            bomb.DamageDelay = 0.5f;
            bomb.Factor = 100;
            return bomb.GetComponent<Prefetchable>();
        }

        // The burst: three bomb waves, half a second apart, each hitting every enemy on the field.
        private static Prefetchable burst(string id)
        {
            Bomb_Burst burst = Build.Prefab<Bomb_Burst>("Bomb_Burst", id);
            Build.Add<Animation>(burst.gameObject);
            burst.BombPlane = Build.Obj("BombPlane", burst);
            burst.OnHitExplosion = Explosion;
            burst.DamageDelay = new List<float> { 0.5f, 1f, 1.5f };
            burst.DamageFactor = 50;
            return burst.GetComponent<Prefetchable>();
        }

        // The laser beam: one ray from the ship that turns to the strongest enemy and stays on it for three seconds.
        private static Prefetchable laserBeam(string id)
        {
            Laser_1 beam = Build.Prefab<Laser_1>("Laser_Beam", id);
            beam.Duration = 3;
            beam.DamageFactor = 30;
            beam.LaserRays.Add(ionRay(beam, "Ray", 3, 0));
            return beam.GetComponent<Prefetchable>();
        }

        // A ray that fires at the strongest enemy (again each time it comes on) for beamTime seconds, then pauses.
        private static IonStormLaserRay ionRay(Component owner, string name, float beamTime, float offset)
        {
            IonStormLaserRay ray = Build.Obj<IonStormLaserRay>(name, owner);
            ray.Mode = IonStormLaserRay.TargetMode.Retarget;
            ray.Width = 1;
            ray.BeamTime = beamTime;
            ray.Pause = 0.5f;
            ray.offset = offset;
            return ray;
        }

        // The drones: two drones fly in from behind the ship and each keeps a laser on a random enemy for ten seconds,
        // then they explode. A drone is a laser weapon (on the Player layer, one ray at its laser point) whose beam the
        // drone switches; its script only waits, so it never ends and never releases the drone, and its context leaves
        // the weapon itself out when it activates the object's weapons (IgnoreInitialActivate).
        private static Prefetchable drones(string id)
        {
            LaserRay ray = Build.Prefab<LaserRay>("LaserRay", "LaserRay");
            ray.gameObject.layer = LayerMask.NameToLayer("Player");
            Laser_LaserDrones drones = Build.Prefab<Laser_LaserDrones>("Laser_Drones", id);
            drones.RotationTransform = Build.Obj("Rotation", drones).transform;
            foreach (float x in new[] { -4f, 4f })
            {
                LaserWeapon weapon = Build.Obj<LaserWeapon>("Drone", drones.RotationTransform);
                weapon.transform.localPosition = new Vector3(x, 0, 0);
                weapon.gameObject.layer = LayerMask.NameToLayer("Player");
                weapon.IgnoreInitialActivate = true;
                weapon.Laser = ray.GetComponent<Prefetchable>();
                weapon.Width = 1;
                weapon.LaserPoints.Add(Build.Obj("LaserPoint", weapon).transform);
                weapon.Commands.Commands.Add(new WaitCmd { Infinite = true });
                drones.Drones.Add(Build.Add<Drone>(weapon.gameObject));
            }
            drones.Explosions.Add(Explosion);
            drones.RotationSpeed = 36;
            drones.DPSFactor = 6;
            return drones.GetComponent<Prefetchable>();
        }

        // The gatling: a gun on the ship that fires a bullet at the nearest enemy every tenth of a second, LoopCount times.
        private static Prefetchable gatling(string id)
        {
            Projectile_GattlingGun gatling = Build.Prefab<Projectile_GattlingGun>("Laser_Gatling", id);
            gatling.gameObject.layer = LayerMask.NameToLayer("Player");
            gatling.LoopVariable = "shots";
            gatling.LoopCount = 100;
            gatling.Weapon = gun(gatling, Bullet, 60, new Vector3(0, 0, 2), 0.1f, gatling.LoopVariable);
            return gatling.GetComponent<Prefetchable>();
        }

        // The ion storm: four rays that each turn to the strongest enemy and fire on and off for six seconds.
        private static Prefetchable ionStorm(string id)
        {
            Laser_IonStorm storm = Build.Prefab<Laser_IonStorm>("Laser_IonStorm", id);
            storm.Duration = 6;
            storm.DPSFactor = 6;
            for (int i = 0; i < 4; i++)
            {
                storm.lasers.Add(ionRay(storm, "Ray" + i, 1, i * 0.25f));
            }
            return storm.GetComponent<Prefetchable>();
        }

        // The deflect shield: a shield around the ship that takes every hit for five seconds (a box on the Player layer
        // around the ship's, where the enemies' missiles aimed at the shielded ship meet it).
        private static Prefetchable deflect(string id)
        {
            PlayerTimeShield shield = Build.Prefab<PlayerTimeShield>("Shield_Deflect", id);
            shield.ColliderObj = body(shield, "Player", new Vector3(6, 3, 5));
            shield.Time = 5;
            return shield.GetComponent<Prefetchable>();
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
        // few seconds, again and again. With a counter it is an ability's burst, on the ability's own object, that fires as
        // long as that context variable is below the limit that its jump's condition holds; the end of its script then
        // gives the ability back to the pool.
        private static ProjectileWeapon gun(Component owner, Prefetchable projectile, float speed, Vector3 muzzle, float every, string counter = null)
        {
            ProjectileWeapon gun = counter == null ? Build.Obj<ProjectileWeapon>("Gun", owner) : Build.Add<ProjectileWeapon>(owner.gameObject);
            gun.Identifier = "Gun";
            gun.gameObject.layer = owner.gameObject.layer;
            gun.Projectile = projectile;
            gun.Speed = speed;
            Transform launch = Build.Obj("Muzzle", gun).transform;
            launch.localPosition = muzzle;
            launch.localRotation = Quaternion.LookRotation(muzzle, Vector3.up);
            JumpCmd again = new JumpCmd { JumpLabel = "fire" };
            if (counter != null)
            {
                gun.Commands.Commands.Add(new ContextVariableCmd { VariableName = counter, Action = ContextVariableCmd.ContextVariableAction.Set });
                again.Condition.Conditions.Add(new ContextVariableCondition { VariableName = counter, Comp = GameConditionNumericComparator.less });
            }
            gun.Commands.Commands.Add(new LabelCmd { Label = "fire" });
            gun.Commands.Commands.Add(new WaitCmd { Duration = every });
            gun.Commands.Commands.Add(new LaunchProjectileCmd { LaunchTransform = launch });
            if (counter != null)
            {
                gun.Commands.Commands.Add(new ContextVariableCmd { VariableName = counter, Action = ContextVariableCmd.ContextVariableAction.Add, Value = 1 });
            }
            gun.Commands.Commands.Add(again);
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
