// Plain stand-in of the card game, which can't be had here: data holders under the game's names that
// do the obvious and draw nothing. Only the members that the plug-in calls, plus the few that the
// host's part (the example and the tests) needs to set up a run and a battle and play its turns.
// Where the API library patches the game in play (spawning a registered opponent, wearing a custom
// mask), the game here asks the API replacement's registries itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InscryptionAPI.Encounters;
using InscryptionAPI.Items;
using InscryptionAPI.Masks;
using UnityEngine;

namespace DiskCardGame
{
    public enum Ability { None, Flying, Reach }
    public enum CardMetaCategory { ChoiceNode, TraderOffer, Rare }
    public enum StoryEvent { None, LeshyDefeated }
    public enum Emotion { Neutral }

    public class CardInfo : UnityEngine.Object
    {
        public string displayedName;
        public string description;
        public int baseAttack;
        public int baseHealth;
        public int cost;
        public Texture portraitTex;
        public List<Ability> abilities = new List<Ability>();
        public List<CardMetaCategory> metaCategories = new List<CardMetaCategory>();

        public int Attack => baseAttack;
        public int Health => baseHealth;
        public List<Ability> Abilities => abilities;

        // Not inlined, so that a Harmony patch on it is seen by every caller.
        public int BloodCost { [MethodImpl(MethodImplOptions.NoInlining)] get => cost; }

        public object Clone()
        {
            var copy = (CardInfo)MemberwiseClone();
            copy.abilities = new List<Ability>(abilities);
            copy.metaCategories = new List<CardMetaCategory>(metaCategories);
            return copy;
        }
    }

    public class CardModificationInfo
    {
        public int attackAdjustment;
        public int healthAdjustment;
    }

    /// <summary>The game's cards, found by name.</summary>
    public static class CardLoader
    {
        public static readonly List<CardInfo> AllData = new List<CardInfo>
        {
            Card("Squirrel", 0, 1, 0), Card("Opossum", 1, 2, 0), Card("Coyote", 2, 1, 0),
            Card("Sparrow", 1, 2, 1, Ability.Flying), Card("Wolf", 3, 2, 2), Card("Bullfrog", 1, 2, 1, Ability.Reach),
            Card("Bonehound", 2, 3, 0), Card("Raven", 2, 3, 2, Ability.Flying), Card("Grizzly", 4, 6, 3),
        };

        public static CardInfo GetCardByName(string name)
        {
            CardInfo card = AllData.Find(c => c.name == name);
            return card != null ? (CardInfo)card.Clone() : null;
        }

        private static CardInfo Card(string name, int attack, int health, int blood, params Ability[] abilities) => new CardInfo
        {
            name = name, displayedName = name, baseAttack = attack, baseHealth = health, cost = blood, abilities = new List<Ability>(abilities),
        };
    }

    public class PlayableCard : MonoBehaviour
    {
        public CardInfo Info { get; private set; }
        public CardSlot Slot { get; internal set; }
        public CardTriggerHandler TriggerHandler { get; private set; }
        public List<CardModificationInfo> TemporaryMods { get; } = new List<CardModificationInfo>();
        public bool Dead { get; private set; }

        public int Attack { get { int a = Info.Attack; foreach (var mod in TemporaryMods) a += mod.attackAdjustment; return a; } }
        public int Health { get { int h = Info.Health; foreach (var mod in TemporaryMods) h += mod.healthAdjustment; return h; } }

        public static PlayableCard Spawn(CardInfo info)
        {
            PlayableCard card = new GameObject(info.name).AddComponent<PlayableCard>();
            card.Info = info;
            card.TriggerHandler = new CardTriggerHandler(info.Abilities);
            return card;
        }

        public void AddTemporaryMod(CardModificationInfo mod) => TemporaryMods.Add(mod);
        public void SetInfo(CardInfo info) => Info = info;

        /// <summary>The card leaves its slot and the table.</summary>
        public IEnumerator Die(bool wasSacrifice, PlayableCard killer = null, bool playSound = true)
        {
            if (Dead) yield break;
            Dead = true;
            if (Slot != null && Slot.Card == this) Slot.Card = null;
            Slot = null;
            Destroy(gameObject);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>The sigils that a card on the table still acts on.</summary>
    public class CardTriggerHandler
    {
        public CardTriggerHandler(List<Ability> abilities) { Abilities = new List<Ability>(abilities); }
        public List<Ability> Abilities { get; }
        public void RemoveAbility(Ability ability) => Abilities.Remove(ability);
    }

    public class CardSlot
    {
        public PlayableCard Card { get; internal set; }
        public CardSlot opposingSlot;
    }

    public class BoardManager
    {
        private readonly List<CardSlot> playerSlots = new List<CardSlot>();
        private readonly List<CardSlot> opponentSlots = new List<CardSlot>();

        /// <summary>A board of the given number of lanes: a slot a side in each, facing each other.</summary>
        public BoardManager(int lanes)
        {
            for (int i = 0; i < lanes; i++)
            {
                var player = new CardSlot();
                var opponent = new CardSlot { opposingSlot = player };
                player.opposingSlot = opponent;
                playerSlots.Add(player);
                opponentSlots.Add(opponent);
            }
        }

        public static BoardManager Instance { get; set; }
        public List<CardSlot> PlayerSlotsCopy => new List<CardSlot>(playerSlots);
        public List<CardSlot> OpponentSlotsCopy => new List<CardSlot>(opponentSlots);
        public List<CardInfo> PlayerCardsPlayedThisRound { get; } = new List<CardInfo>();

        public IEnumerator CreateCardInSlot(CardInfo info, CardSlot slot, float transitionLength = 0.1f, bool resolveTriggers = true)
        {
            Place(PlayableCard.Spawn(info), slot);
            yield return new WaitForSeconds(transitionLength);
        }

        /// <summary>The player plays a card into a slot, and it counts as played this round.</summary>
        public IEnumerator ResolveCardOnBoard(PlayableCard card, CardSlot slot)
        {
            Place(card, slot);
            PlayerCardsPlayedThisRound.Add(card.Info);
            yield return new WaitForSeconds(0.1f);
        }

        private static void Place(PlayableCard card, CardSlot slot)
        {
            slot.Card = card;
            card.Slot = slot;
        }
    }

    public class PlayerHand
    {
        public static PlayerHand Instance { get; set; }
        public List<PlayableCard> CardsInHand { get; } = new List<PlayableCard>();

        public PlayableCard AddCardToHand(CardInfo info)
        {
            PlayableCard card = PlayableCard.Spawn(info);
            CardsInHand.Add(card);
            return card;
        }

        public void RemoveCardFromHand(PlayableCard card) => CardsInHand.Remove(card);
    }

    public class DeckInfo
    {
        public List<CardInfo> Cards { get; } = new List<CardInfo>();
    }

    public class RunState
    {
        public static RunState Run { get; set; }
        public int regionTier;
        public DeckInfo playerDeck = new DeckInfo();
        public int DifficultyModifier { get; set; }
    }

    public static class SaveFile
    {
        /// <summary>True in challenge mode.</summary>
        public static bool IsAscension { get; set; }
    }

    /// <summary>The game's battle scene, which the host loads: a new run of that region tier, a board
    /// of four lanes, a hand, and the battle's managers.</summary>
    public static class BattleScene
    {
        public static void Load(int regionTier, bool challenge)
        {
            SaveFile.IsAscension = challenge;
            RunState.Run = new RunState { regionTier = regionTier };
            BoardManager.Instance = new BoardManager(4);
            PlayerHand.Instance = new PlayerHand();
            TurnManager.Instance = new TurnManager();
            GameFlowManager.Instance = new GameFlowManager();
            TextDisplayer.Instance = new TextDisplayer();
            LeshyAnimationController.Instance = new LeshyAnimationController();
        }
    }

    public class CardBattleNodeData
    {
        public int difficulty;
    }

    public class RegionData
    {
        public List<Opponent.Type> bosses;
    }

    public class EncounterData
    {
        public Opponent.Type opponentType;
        public EncounterBlueprintData Blueprint;
    }

    public class EncounterBlueprintData : UnityEngine.Object
    {
        public class CardBlueprint
        {
            public CardInfo card;
            public int minDifficulty = 0;
            public int maxDifficulty = 20;
        }

        public int minDifficulty;
        public int maxDifficulty;
        public List<List<CardBlueprint>> turns = new List<List<CardBlueprint>>();
    }

    public static class EncounterBuilder
    {
        /// <summary>Each turn keeps the cards whose difficulty range holds the battle's difficulty.</summary>
        public static List<List<CardInfo>> BuildOpponentTurnPlan(EncounterBlueprintData blueprint, int difficulty, bool removeLockedCards)
        {
            var plan = new List<List<CardInfo>>();
            foreach (List<EncounterBlueprintData.CardBlueprint> turn in blueprint.turns)
                plan.Add(turn.FindAll(b => b.card != null && difficulty >= b.minDifficulty && difficulty <= b.maxDifficulty)
                             .ConvertAll(b => (CardInfo)b.card.Clone()));
            return plan;
        }
    }

    public class TurnManager
    {
        public static TurnManager Instance { get; set; }
        public Opponent Opponent { get; private set; }
        public CardBattleNodeData BattleNodeData { get; private set; }
        public SpecialBattleSequencer SpecialSequencer { get; private set; }

        /// <summary>A boss battle: the boss type's sequencer builds the encounter, and the encounter's
        /// opponent is spawned.</summary>
        public EncounterData SetupBattle(Opponent.Type bossType, CardBattleNodeData nodeData)
        {
            BattleNodeData = nodeData;
            string sequencerId = OpponentManager.AllOpponents.Find(o => o.Id == bossType).SpecialSequencerId;
            Type sequencerType = SpecialSequenceManager.AllSpecialSequences.Find(s => s.Id == sequencerId).SpecialSequencer;
            SpecialSequencer = (SpecialBattleSequencer)new GameObject("SpecialSequencer").AddComponent(sequencerType);
            EncounterData encounter = SpecialSequencer.BuildCustomEncounter(nodeData);
            Opponent = Opponent.SpawnOpponent(encounter);
            return encounter;
        }
    }

    public class GameFlowManager
    {
        public static GameFlowManager Instance { get; set; }
        public bool BattleLost { get; private set; }

        public IEnumerator PlayerLostBattleSequence(Opponent opponent)
        {
            BattleLost = true;
            if (opponent != null && TextDisplayer.Instance != null)
                yield return TextDisplayer.Instance.ShowUntilInput(opponent.DefeatedPlayerDialogue);
        }
    }

    public class TextDisplayer
    {
        public enum LetterAnimation { None, Jitter }

        public static TextDisplayer Instance { get; set; }
        public List<string> ShownLines { get; } = new List<string>();

        /// <summary>Shows a line on the console; the player's input is taken as given at once.</summary>
        public IEnumerator ShowUntilInput(string message, float effectFOVOffset = -2.5f, float effectEyelidIntensity = 0.5f,
            Emotion emotion = Emotion.Neutral, LetterAnimation letterAnimation = LetterAnimation.Jitter,
            DialogueEvent.Speaker speaker = DialogueEvent.Speaker.Single, string[] variableStrings = null, bool obeyTimescale = true)
        {
            ShownLines.Add(message);
            Console.WriteLine("  「" + message + "」");
            yield return null;
        }
    }

    public class DialogueEvent
    {
        public enum Speaker { Single }
    }

    public class Opponent : MonoBehaviour
    {
        public enum Type { Default, ProspectorBoss, AnglerBoss, TrapperTraderBoss, LeshyBoss }

        public EncounterBlueprintData Blueprint { get; set; }
        public int NumLives { get; private set; }
        public int NumTurnsTaken { get; private set; }
        public List<List<CardInfo>> TurnPlan { get; private set; } = new List<List<CardInfo>>();
        public List<CardInfo> Queue { get; } = new List<CardInfo>();

        public virtual int StartingLives => 1;
        protected internal virtual string DefeatedPlayerDialogue => "(the game's own line for a lost battle)";

        public virtual IEnumerator IntroSequence(EncounterData encounter) { yield break; }
        public virtual IEnumerator OutroSequence(bool wasDefeated) { yield break; }
        protected internal virtual IEnumerator StartNewPhaseSequence() { yield break; }

        /// <summary>The opponent that the encounter names, of the type that the API's registry holds for it.</summary>
        public static Opponent SpawnOpponent(EncounterData encounter)
        {
            System.Type type = OpponentManager.AllOpponents.Find(o => o.Id == encounter.opponentType).OpponentType;
            var opponent = (Opponent)new GameObject("Opponent").AddComponent(type);
            opponent.Blueprint = encounter.Blueprint;
            opponent.NumLives = opponent.StartingLives;
            return opponent;
        }

        /// <summary>The turns already taken stay; the new plan follows them.</summary>
        public void ReplaceAndAppendTurnPlan(List<List<CardInfo>> newTurnPlan)
        {
            TurnPlan = TurnPlan.GetRange(0, Math.Min(NumTurnsTaken, TurnPlan.Count));
            TurnPlan.AddRange(newTurnPlan);
        }

        /// <summary>The next planned turn's cards go into the queue, one queue slot a lane.</summary>
        public IEnumerator QueueNewCards(bool doTween = true, bool changeView = true)
        {
            if (NumTurnsTaken >= TurnPlan.Count) yield break;
            foreach (CardInfo card in TurnPlan[NumTurnsTaken])
                if (Queue.Count < BoardManager.Instance.OpponentSlotsCopy.Count) Queue.Add(card);
            yield return new WaitForSeconds(0.1f);
        }

        /// <summary>The opponent's turn: queued cards go into the free slots, then the next turn is queued.</summary>
        public IEnumerator PlayCardsInQueue()
        {
            foreach (CardSlot slot in BoardManager.Instance.OpponentSlotsCopy)
            {
                if (Queue.Count == 0) break;
                if (slot.Card != null) continue;
                yield return BoardManager.Instance.CreateCardInSlot(Queue[0], slot);
                Queue.RemoveAt(0);
            }
            NumTurnsTaken++;
            yield return QueueNewCards();
        }

        /// <summary>The player has dealt the damage that takes a life: a new phase while lives remain,
        /// the outro after the last.</summary>
        public IEnumerator TakeLife()
        {
            NumLives--;
            if (NumLives > 0) yield return StartNewPhaseSequence();
            else yield return OutroSequence(true);
        }
    }

    public class Part1BossOpponent : Opponent
    {
        private GameObject skull;

        public override int StartingLives { [MethodImpl(MethodImplOptions.NoInlining)] get => 2; }

        /// <summary>The boss's skull, three units tall, comes onto the table.</summary>
        public override IEnumerator IntroSequence(EncounterData encounter)
        {
            skull = GameObject.CreatePrimitive(PrimitiveType.Quad);
            skull.AddComponent<BossSkull>();
            skull.transform.localScale = new Vector3(2f, 3f, 1f);
            yield return base.IntroSequence(encounter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal override IEnumerator StartNewPhaseSequence() { yield return new WaitForSeconds(0.5f); }

        public override IEnumerator OutroSequence(bool wasDefeated)
        {
            Destroy(skull);
            yield return base.OutroSequence(wasDefeated);
        }
    }

    /// <summary>The game's final boss.</summary>
    public class LeshyBossOpponent : Part1BossOpponent
    {
        protected internal override string DefeatedPlayerDialogue { [MethodImpl(MethodImplOptions.NoInlining)] get => "(the final boss's own line for a lost battle)"; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerator IntroSequence(EncounterData encounter)
        {
            yield return TextDisplayer.Instance.ShowUntilInput("(the final boss's own intro)");
            yield return base.IntroSequence(encounter);
        }

        /// <summary>The masks of the bosses beaten on the way come to orbit the table.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal override IEnumerator StartNewPhaseSequence()
        {
            yield return base.StartNewPhaseSequence();
            new GameObject("LeshyMaskOrbiter").AddComponent<LeshyMaskOrbiter>().SpawnMasks();
        }
    }

    public class BossSkull : MonoBehaviour { }

    public class LeshyMaskOrbiter : MonoBehaviour
    {
        private List<Transform> maskParents;

        /// <summary>Three mask parents at half scale, each holding the sprite of a mask.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnMasks()
        {
            maskParents = new List<Transform>();
            for (int i = 0; i < 3; i++)
            {
                var parent = new GameObject("MaskParent" + i);
                parent.transform.SetParent(transform, false);
                parent.transform.localScale = Vector3.one * 0.5f;
                parent.AddComponent<SpriteRenderer>();
                maskParents.Add(parent.transform);
            }
        }
    }

    public class LeshyAnimationController
    {
        public enum Mask { Prospector, Angler, Trapper, Trader, Doctor, Woodcarver }

        public static LeshyAnimationController Instance { get; set; }
        public GameObject CurrentMask { get; private set; }
        public bool MaskShown { get; private set; }

        /// <summary>A custom mask is worn as the API library does: an instance of its registered prefab,
        /// with its behaviour added and initialized. The game's own masks are not worn here: their prefab is a
        /// placeholder that only serves to measure them.</summary>
        public void PutOnMask(Mask mask, bool skipTransition)
        {
            if (CurrentMask != null) UnityEngine.Object.Destroy(CurrentMask);
            CurrentMask = null;
            CustomMask custom = MaskManager.CustomMasks.Find(m => m.ID == mask);
            if (custom != null && MaskManager.TypeToPrefabLookup.TryGetValue(custom.ModelType, out ResourceLookup prefab))
            {
                CurrentMask = UnityEngine.Object.Instantiate(prefab.Get<GameObject>());
                CurrentMask.SetActive(true);
                if (custom.BehaviourType != null) ((MaskBehaviour)CurrentMask.AddComponent(custom.BehaviourType)).Initialize(custom);
            }
            SetMaskShown(true);
        }

        public void SetMaskShown(bool shown) { MaskShown = shown; }
    }

    public class SpecialBattleSequencer : MonoBehaviour
    {
        public virtual EncounterData BuildCustomEncounter(CardBattleNodeData nodeData) => null;
        public virtual bool RespondsToTurnEnd(bool playerTurnEnd) => false;
        public virtual IEnumerator OnTurnEnd(bool playerTurnEnd) { yield break; }
        public virtual IEnumerator PlayerUpkeep() { yield break; }
    }

    public abstract class Part1BossBattleSequencer : SpecialBattleSequencer
    {
        public abstract Opponent.Type BossType { get; }
        protected abstract StoryEvent DefeatedStoryEvent { get; }

        public override EncounterData BuildCustomEncounter(CardBattleNodeData nodeData) => new EncounterData { opponentType = BossType };
    }

    public class LeshyBattleSequencer : Part1BossBattleSequencer
    {
        public override Opponent.Type BossType => Opponent.Type.LeshyBoss;
        protected override StoryEvent DefeatedStoryEvent => StoryEvent.LeshyDefeated;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerator PlayerUpkeep() { yield return new WaitForSeconds(0.1f); }
    }
}
