/*
 * Checks the item and fight rules on objects built in code instead of loaded from data: gadget
 * wear and repair, the purse, the attack roll and its damage, an ongoing aspect and the cool-down.
 * Each item comes from its private static Factory through Create, with its data assets filled by
 * Fields.Make and Fields.Set. Tests that need the hit point scale install a Master singleton by
 * writing its static field, and they queue an undo that Dispose runs afterwards. The "Game"
 * collection keeps these tests from running in parallel with other classes in that collection
 * while that static state is changed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Fields;

namespace Dungeon.Tests
{
    // Items and the fight: gadget wear and repair, the treasure purse, the attack roll and its damage, cool-downs.
    [Collection("Game")]
    public class ItemsTests : IDisposable
    {
        /// <summary>
        /// Undo actions for static game state that the helpers change, run in the order they were
        /// added.
        /// </summary>
        private readonly List<Action> m_undo = new List<Action>();

        /// <summary>
        /// xUnit disposes the class instance after each test, so the installed Master is cleared
        /// even when an assertion has failed.
        /// </summary>
        public void Dispose()
        {
            foreach (Action undo in m_undo)
                undo();
        }

        [Fact]
        public void WornGadgetDegradesBreaksAndRepairsAtItsCost()
        {
            // The expected numbers fit 4 wear steps of 25 condition each, with each step adding a
            // quarter of the 200 base cost to the repair cost.
            BootData data = Sandals(200, 4);
            Boot boots = Create<Boot>(data, null);

            boots.DegradeCondition();
            Assert.Equal(75, boots.condition);
            Assert.Equal(50, boots.repairCost);
            // Rebuilding from the save keeps the worn condition.
            Assert.Equal(75, Create<Boot>(data, boots.GetSave()).condition);

            // Five steps past the first one: condition stops at 0, degradation at the durability
            // of 4, and the repair cost at the full base cost.
            for (int i = 0; i < 5; i++)
                boots.DegradeCondition();
            Assert.Equal(0, boots.condition);
            Assert.Equal(4, boots.degradation);
            Assert.Equal(200, boots.repairCost);

            // Repair reports true when there was wear, restoring 100 and clearing the cost; on an
            // unworn item it reports false.
            Assert.True(boots.RepairCondition());
            Assert.Equal(100, boots.condition);
            Assert.Equal(0, boots.repairCost);
            Assert.False(boots.RepairCondition());

            // Durability 0 means no wear: canDegrade is false and DegradeCondition leaves the
            // condition at 100.
            Boot sturdy = Create<Boot>(Sandals(200, 0), null);
            sturdy.DegradeCondition();
            Assert.False(sturdy.canDegrade);
            Assert.Equal(100, sturdy.condition);
        }

        [Fact]
        public void TreasurePaysFromGoldThenRubiesAndRefusesWhenShort()
        {
            // The data gives 30 gold, so Add(20, 2) leaves 50 gold and 2 rubies, with each ruby
            // counted at GOLD_PER_RUBY.
            TreasureData data = Make<TreasureData>("Purse", "m_plunder", new PlunderData(), "m_gold", 30);
            Treasure purse = Create<Treasure>(data, null);
            purse.Add(20, 2);
            Assert.Equal(50 + 2 * Treasure.GOLD_PER_RUBY, purse.convertedGold);

            // A price one above the whole converted worth is refused and leaves both coins as they
            // were.
            Assert.False(purse.Pay(purse.convertedGold + 1));
            Assert.Equal(50, purse.gold);
            Assert.Equal(2, purse.ruby);

            // The 50 gold do not cover 120, so one ruby is spent and 30 gold are left.
            Assert.True(purse.Pay(120));
            Assert.Equal(30, purse.gold);
            Assert.Equal(1, purse.ruby);
            Assert.Equal(purse.convertedGold, Create<Treasure>(data, purse.GetSave()).convertedGold);

            // An unworn boot with base cost 200 cashes out at 50.
            Assert.Equal(50, Treasure.CashOutGold(Create<Boot>(Sandals(200, 4), null)));
        }

        [Fact]
        public void HitFollowsTheRollAndTheDefendersTraits()
        {
            // Every expected damage below is multiplied by this scale of 10.
            UseMaster(10);
            AspectInfo fire = Make<AspectInfo>("Fire", "m_kind", AspectInfo.Kind.FIRE, "m_ongoingData", new AspectOngoingData());
            // Damage minimum and maximum are equal, so the rolls give fixed damage: 4 for the
            // sword, 2 for the flame.
            AssaultData sword = Assault("Sword", TraitInfo.Kind.COMBAT, fire, 4);
            AssaultData flame = Assault("Flame", TraitInfo.Kind.MAGIC, fire, 2);
            // The boost names the flame as its critical assault, which a natural 20 adds as a
            // second hit.
            Blow blow = new Blow(Make<BoostData>("Flaming", "m_criticalAssault", flame));
            Attributes attacker = Traits(TraitInfo.Kind.COMBAT, 12, TraitInfo.Kind.DAMAGE_HEALTH, 1);
            Attributes defender = Traits(TraitInfo.Kind.DEFENSE, 14);
            AssaultData used;

            // roll + combat - defense must reach 11: 13 hits, 12 misses
            Assert.Empty(sword.Attack(blow, 0, attacker, 12, defender, out used));
            // A miss still reports the sword as the assault used.
            Assert.Same(sword, used);
            AssaultHit hit = Assert.Single(sword.Attack(blow, 0, attacker, 13, defender, out used));
            // Sword damage 4 plus the attacker's DAMAGE_HEALTH of 1, times the scale: 50.
            Assert.Equal((4 + 1) * 10, hit.damage);
            Assert.Same(fire, hit.aspect);

            // the defender's resist to the aspect takes its share off before the hit point scale
            defender.TuneResist(new AspectTune(AspectInfo.Kind.FIRE, 2));
            Assert.Equal((4 + 1 - 2) * 10, Assert.Single(sword.Attack(blow, 0, attacker, 13, defender, out used)).damage);
            // Rolls 13 to 20 hit, 8 of 20 faces, each for 30, so the estimate is 240 / 20 = 12 in
            // integer arithmetic.
            Assert.Equal(8 * 30 / 20, sword.CalculateAttack(blow, 0, attacker, defender).EstimateDamage(sword.damage.CalculateDamage(attacker, null, null, defender)));

            // dispel, not defense, wards magic; a natural 20 always hits and adds the boost's critical assault
            defender.TuneTrait(TraitInfo.Kind.DEFENSE, 100);
            List<AssaultHit> hits = sword.Attack(blow, 0, attacker, 20, defender, out used);
            // The sword still hits for 30 against defense 114; the flame adds (2 + 1 - 2) * 10 =
            // 10, and used becomes the flame.
            Assert.Equal(new[] { 30, (2 + 1 - 2) * 10 }, hits.ConvertAll(h => h.damage));
            Assert.Same(flame, used);
            // A roll of 1 plus magic 11 reaches 11, since the defender has no dispel and its
            // defense of 114 does not count against magic.
            Assert.Single(flame.Attack(blow, 0, Traits(TraitInfo.Kind.MAGIC, 11), 1, defender, out used));
        }

        [Fact]
        public void OngoingAspectHurtsEachIntervalLessTheResistAndWearsOff()
        {
            UseMaster(10);
            // Lasts 5 seconds and hurts for 3 every 2 seconds; the empty tune list keeps the
            // aspect from carrying trait changes.
            AspectOngoingData burn = Set(new AspectOngoingData(), "m_duration", 5, "m_damage", 3, "m_interval", 2, "m_tunes", new List<TraitTune>());
            AspectOngoing ongoing = new AspectOngoing(null, Make<AspectInfo>("Fire", "m_kind", AspectInfo.Kind.FIRE, "m_ongoingData", burn));
            Attributes defender = Traits();
            defender.TuneResist(new AspectTune(AspectInfo.Kind.FIRE, 1));
            List<int> hurt = new List<int>();
            for (bool over = false; !over; )
            {
                int damage;
                // Each call advances one second; the loop ends on the call that reports
                // completion.
                over = ongoing.IsComplete(1f, defender, out damage);
                hurt.Add(damage);
            }
            // Five calls, with hurt on every second one: (3 - 1 resist) * 10 = 20.
            Assert.Equal(new[] { 0, 20, 0, 20, 0 }, hurt);
        }

        [Fact]
        public void CoolDownRunsOut()
        {
            AssaultCoolDown coolDown = new AssaultCoolDown();
            coolDown.Reset();
            Assert.False(coolDown.cooling);

            // After 1 of 2 seconds the cool-down is half full and Reduce has not yet reported its
            // end.
            coolDown.Start(2f);
            Assert.False(coolDown.Reduce(1f));
            Assert.True(coolDown.cooling);
            Assert.Equal(0.5f, coolDown.fill);

            // Overshooting by 0.5 still ends it: Reduce reports true once, fill stops at 1, and a
            // further Reduce reports false.
            Assert.True(coolDown.Reduce(1.5f));
            Assert.False(coolDown.cooling);
            Assert.Equal(1f, coolDown.fill);
            Assert.False(coolDown.Reduce(1f));
        }

        /// <summary>
        /// The least AssaultInterface the attack needs, supplying only the boost; every other
        /// member is empty or null.
        /// </summary>
        private class Blow : AssaultInterface
        {
            private BoostData m_boost;
            public Blow(BoostData boost) { m_boost = boost; }
            public string name { get { return "Blow"; } }
            public BoostData boostData { get { return m_boost; } }
            public AssaultSkill GetSkillBoost(int level) { return null; }
            public AssaultData GetAssaultData(int level) { return null; }
            public bool GetAnimation(out string animation, out bool showTrail) { animation = null; showTrail = false; return false; }
            public void AssaultComplete() { }
        }

        /// <summary>
        /// Game code reads the singleton from the private static s_instance, so the component is
        /// written there; the undo clears it and destroys the object.
        /// </summary>
        private void UseMaster(int hitPointScale)
        {
            GameObject gameObject = new GameObject("Master");
            Master master = Set(gameObject.AddComponent<Master>(), "m_hitPointScale", hitPointScale);
            FieldInfo instance = typeof(Master).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static);
            instance.SetValue(null, master);
            m_undo.Add(() => { instance.SetValue(null, null); UnityEngine.Object.DestroyImmediate(gameObject); });
        }

        /// <summary>
        /// Boot-slot item data with the given base cost and durability; the empty tune list gives
        /// the gadget no trait changes.
        /// </summary>
        private static BootData Sandals(int cost, int durability)
        {
            return Make<BootData>("Sandals",
                "m_plunder", Set(new PlunderData(), "m_slot", SlotData.Kind.BOOT, "m_baseCost", cost),
                "m_gadget", Set(new GadgetData(), "m_durability", durability, "m_baseTunes", new List<TraitTune>()));
        }

        /// <summary>
        /// DAMAGE_HEALTH is the damage trait, which is why the attacker's tune of 1 adds to each
        /// hit.
        /// </summary>
        private static AssaultData Assault(string name, TraitInfo.Kind attack, AspectInfo aspect, int damage)
        {
            return Make<AssaultData>(name, "m_attack", attack, "m_damage", Set(new AssaultDamage(),
                "m_aspect", aspect, "m_damageMin", damage, "m_damageMax", damage, "m_damageTrait", TraitInfo.Kind.DAMAGE_HEALTH));
        }

        /// <summary>
        /// Arguments come in kind-and-amount pairs; an odd count reads past the end.
        /// </summary>
        private static Attributes Traits(params object[] tunes)
        {
            Attributes attributes = new Attributes();
            for (int i = 0; i < tunes.Length; i += 2)
                attributes.TuneTrait((TraitInfo.Kind)tunes[i], (int)tunes[i + 1]);
            return attributes;
        }

        // The item as its factory makes it from data and an optional save (what Plunder.GetByData/GetBySave call).
        private static T Create<T>(ScriptableObject data, PlunderSave save)
        {
            // The Factory is found by name as a non-public static method; a null save gives a
            // fresh item, and exceptions inside it arrive wrapped by Invoke.
            return (T)typeof(T).GetMethod("Factory", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { data, save });
        }
    }
}
