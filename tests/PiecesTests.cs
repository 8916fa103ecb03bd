/*
 * Tests Piece's static list and a Character's assault and move, using three small fakes: Post, a
 * bare Piece; Fighter, a Character whose model has a blank animator; and Swing, an assault that
 * counts its completions. The constructor initializes the container pool only the first time,
 * places an uninitialized GameScene in its static instance and clears every thing. Dispose clears
 * the things again and resets the static instances of GameScene and Master, so each test in the
 * "Game" collection starts with an empty map and no singletons.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Dungeon;
using FunSound;
using QuareVia;
using UnityEngine;
using Xunit;
using static Fields;

namespace DungeonTests
{
    // Pieces on the map: their list, their release, and an attack that has no animation to play.
    [Collection("Game")]
    public class PiecesTests : IDisposable
    {
        public PiecesTests()
        {
            // The pool is initialized only while its static field is still null, so a second
            // test's constructor leaves the pool already built in place.
            if (typeof(ContainerCache).GetField("s_containerPool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
                ContainerCache.ContainerPool.Initialize(4, 4);
            // a dungeon scene without a player: PieceDestroyed has nothing to count
            Static(typeof(GameScene), "s_instance", RuntimeHelpers.GetUninitializedObject(typeof(GameScene)));
            // Starts each test with an empty piece list, whatever an earlier test left.
            Thing.DestroyThings();
        }

        public void Dispose()
        {
            Thing.DestroyThings();
            Static(typeof(GameScene), "s_instance", null);
            Static(typeof(Master), "s_instance", null);
        }

        [Fact]
        public void ReleasedPieceLeavesTheUpdateListAndDestroyThingsEmptiesTheMap()
        {
            Post stays = Post.Place("Stays");
            Post.Place("Goes").Remove();
            Post.Place("Also").Remove();

            // With a null player this pass returns false; after it the list holds only the piece
            // that was never removed.
            Assert.False(Piece.UpdateAllButPlayer(null));
            Assert.Equal(new Piece[] { stays }, Piece.pieces);

            // Placed and never removed, yet DestroyThings still empties the list.
            Post.Place("Another");
            Thing.DestroyThings();
            Assert.Empty(Piece.pieces);
        }

        [Fact]
        public void AttackWithoutAnimationResolvesAtOnceAndAStepPassesItsHalfwayOnce()
        {
            GameObject master = new GameObject("Master");
            GameObject source = new GameObject("Source");
            SoundSource prefab = source.AddComponent<SoundSource>();
            // Sets the hit-point scale to 1 so hit points stay as set, and gives both sound prefab
            // fields the same source.
            Set(master.AddComponent<Master>(), "m_hitPointScale", 1, "m_attackSourcePrefab", prefab, "m_stepSourcePrefab", prefab);
            Static(typeof(Master), "s_instance", master.GetComponent<Master>());

            AspectInfo aspect = Set(ScriptableObject.CreateInstance<AspectInfo>(), "m_ongoingData", new AspectOngoingData());
            // Damage min and max are both 3, so each hit costs exactly 3: the target's 10 hit
            // points become 7, then 4.
            AssaultDamage damage = Set(new AssaultDamage(), "m_aspect", aspect, "m_damageMin", 3, "m_damageMax", 3);
            Swing swing = new Swing(Set(ScriptableObject.CreateInstance<AssaultData>(), "m_attack", TraitInfo.Kind.COMBAT, "m_damage", damage));
            // Combat 100 against 0 leaves the attacker at the strongest trait value and the target
            // at none.
            Fighter attacker = Fighter.Place("Attacker", 100);
            Fighter target = Fighter.Place("Target", 0);
            try
            {
                // The attack resolves within this call: hit points have already dropped and
                // AssaultComplete has run once before it returns.
                Assert.Equal(Piece.Action.ACTION_LOUD, attacker.HandleAssaultAction(target, swing));
                Assert.Equal(7, target.hitPoints);
                Assert.Equal(1, swing.completed);

                Assert.Equal(Piece.Action.ACTION_LOUD, attacker.HandleAssaultAction(target, swing));
                Assert.Equal(4, target.hitPoints);
                Assert.Equal(2, swing.completed);

                // The whole move runs inside Walk; HalfMove is counted once, and the attacker ends
                // one cell to the right of zero.
                attacker.Walk(Int2.RIGHT);
                Assert.Equal(1, attacker.halfMoves);
                Assert.Equal(Int2.RIGHT, attacker.mapPosition);
            }
            finally
            {
                // Inside finally so that models, the sound source and Master are destroyed even
                // when an assertion fails.
                Thing.DestroyThings();
                UnityEngine.Object.DestroyImmediate(attacker.model);
                UnityEngine.Object.DestroyImmediate(target.model);
                UnityEngine.Object.DestroyImmediate(source);
                UnityEngine.Object.DestroyImmediate(master);
            }
        }

        private class Post : Piece
        {
            public override string displayName { get { return name; } }

            public static Post Place(string name)
            {
                Post post = new Post();
                // Starts the piece at zero, and ListAdd puts it in Piece.pieces, which is the list
                // the test reads.
                post.InitializePiece(name, Int2.ZERO);
                post.ListAdd();
                return post;
            }

            public void Remove()
            {
                // Queues the destruction and then readies it, the two steps in that order.
                QueueDestruction();
                ReadyDestruction();
            }
        }

        // A character whose model has a blank animator: no attack clip to play.
        private class Fighter : Character
        {
            /// <summary>
            /// The fighter's own traits; GetAttributes hands out a copy, so a caller changing the
            /// copy leaves these unchanged.
            /// </summary>
            private Attributes m_attributes = new Attributes();

            /// <summary>
            /// Kept so that cleanup can destroy the model object, which the fighter does not own as
            /// a component.
            /// </summary>
            public GameObject model;
            public int halfMoves;

            public static Fighter Place(string name, int combat)
            {
                Fighter fighter = new Fighter();
                fighter.model = new GameObject(name + "Model");
                // The animator is added with no controller, so there is no attack clip to play.
                AnimationModel model = Set(fighter.model.AddComponent<AnimationModel>(), "m_animator", fighter.model.AddComponent<Animator>());
                fighter.m_attributes.TuneTrait(TraitInfo.Kind.COMBAT, combat);
                fighter.InitializeCharacter(name, Int2.ZERO, model, 1.0f);
                fighter.SetHitPoints(10);
                fighter.ListAdd();
                return fighter;
            }

            public override string displayName { get { return name; } }
            protected override float stepTime { get { return 0.35f; } }
            public override int level { get { return 1; } }
            public override void ChangeFace(Int2 dir) { }
            public override Attributes GetAttributes() { return new Attributes(m_attributes); }
            /// <summary>
            /// Counts each time the move passes its halfway point, in place of any model movement.
            /// </summary>
            protected override void HalfMove(Int2 startPos, Int2 endPos) { halfMoves++; }

            // as Character.Update: frames of the move until it ends (its speed takes six)
            public void Walk(Int2 dir)
            {
                // Speed 10 is set before the loop; DoMove is called with overtime starting at zero
                // and is repeated until it returns false, when the move is done.
                m_moveDir = dir;
                m_attributes.TuneTrait(TraitInfo.Kind.SPEED, 10);
                float overTime = 0f;
                while (DoMove(ref overTime)) { }
            }
        }

        private class Swing : AssaultInterface
        {
            private AssaultData m_data;

            public int completed;

            public Swing(AssaultData data) { m_data = data; }

            public string name { get { return "Swing"; } }
            public BoostData boostData { get { return null; } }
            public AssaultSkill GetSkillBoost(int level) { return null; }
            /// <summary>
            /// Gives the same data at every level, and GetSkillBoost and boostData give none.
            /// </summary>
            public AssaultData GetAssaultData(int level) { return m_data; }
            /// <summary>
            /// Asks for a "Swing" animation with a trail, although the fighter's animator has
            /// nothing to play.
            /// </summary>
            public bool GetAnimation(out string animation, out bool showTrail) { animation = "Swing"; showTrail = true; return true; }
            public void AssaultComplete() { completed++; }
        }

        /// <summary>
        /// Sets a private static field by name; a null value resets the field.
        /// </summary>
        private static void Static(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }
    }
}
