using System.Collections;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class GameManagerTests
    {
        // Runs a boot step as a coroutine, as Lifecycle does, until it is done.
        private static void boot(IEnumerator _step)
        {
            bool done = false;
            new GameObject("boot").AddComponent<MonoBehaviour>().StartCoroutine(run(_step, () => done = true));
            FrameLoop.RunUntil(() => done);
        }

        private static IEnumerator run(IEnumerator _step, System.Action _done)
        {
            yield return _step;
            _done();
        }

        [Fact]
        public void AnAbilityAssignedToASlotIsInThatSlotAfterARestart()
        {
            GameRestart.FreshDataFolder();
            boot(TransactionDBManager.Instance.Initialize());
            boot(PlayerShipConfigManager.Instance.InitCo());
            PlayerShipAbilityConfig beam = PlayerShipConfigManager.Instance.GetAbilityConfigById("ability-laser-beam");
            AbilityManager.Instance.AssignAbility(0, beam, true);

            GameRestart.Restart();
            boot(TransactionDBManager.Instance.Initialize());
            boot(PlayerShipConfigManager.Instance.InitCo());

            Assert.Equal("ability-laser-beam", AbilityManager.Instance.GetAbilityInSlot(0).Id);
            Assert.Null(AbilityManager.Instance.GetAbilityInSlot(1));
            Assert.Equal(1, AbilityManager.Instance.GetFreeTechSlot());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheEnemyNearestAPointIsReturned()
        {
            GameRestart.FreshDataFolder();
            // An enemy prefab as the level holds it; the pool hands out instances as SpawnCmd takes them.
            GameObject prefab = new GameObject("Drone");
            prefab.AddComponent<Destructible>();
            Prefetchable drone = prefab.AddComponent<Prefetchable>();
            drone.Id = "test-enemy-drone";
            prefab.AddComponent<Enemy>();
            PooledObjectManager.Instance.GetObject(drone, new Vector3(10, 0, 0), Quaternion.identity);
            Enemy near = PooledObjectManager.Instance.GetObject(drone, new Vector3(2, 1, 0), Quaternion.identity).GetComponent<Enemy>();
            Enemy nearest = PooledObjectManager.Instance.GetObject(drone, new Vector3(-1, 0, 0), Quaternion.identity).GetComponent<Enemy>();

            Assert.Same(nearest, EnemyManager.Instance.GetNearestEnemy(new Vector3(0, 0, 0)));
            Assert.Same(near, EnemyManager.Instance.GetNearestEnemy(new Vector3(2, 0, 0)));

            // An enemy the player may not target is passed over.
            nearest.SetPlayerTargetable(false);
            Assert.Same(near, EnemyManager.Instance.GetNearestEnemy(new Vector3(0, 0, 0)));
            Assert.Equal(3, EnemyManager.Instance.GetAll().Count);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ATutorialKeySetIsStillSetAfterARestart()
        {
            GameRestart.FreshDataFolder();
            boot(TransactionDBManager.Instance.Initialize());
            Assert.False(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
            TutorialManager.Instance.SetTutorialKey("FB_CONNECT", true);
            TutorialManager.Instance.SetTutorialKey("INTRO_STEP", 3);

            GameRestart.Restart();
            boot(TransactionDBManager.Instance.Initialize());

            Assert.True(TutorialManager.Instance.ExistsTutorialKey("FB_CONNECT"));
            Assert.True(TutorialManager.Instance.GetTutorialKey<bool>("FB_CONNECT", false));
            Assert.Equal(3, TutorialManager.Instance.GetTutorialKey<int>("INTRO_STEP", 0));
            Assert.False(TutorialManager.Instance.ExistsTutorialKey("FB_LIKED"));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
