// Small working replacement of the game's community API library, which can't be had here: real
// registries and look-ups over the stand-in game, with only the members that the plug-in calls and the
// lists that the host reads to create a registered opponent and its sequencer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DiskCardGame;
using InscryptionAPI.Guid;
using InscryptionAPI.Items;
using UnityEngine;

namespace InscryptionAPI.Guid
{
    public static class GuidManager
    {
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int>();
        private static readonly Dictionary<Type, int> NextValue = new Dictionary<Type, int>();

        /// <summary>A new value of the enum for each new pair, the same value for the same pair; new
        /// values start past the largest of the enum's own.</summary>
        public static T GetEnumValue<T>(string guid, string value) where T : unmanaged, Enum
        {
            string key = typeof(T).FullName + "|" + guid + "|" + value;
            if (!Values.TryGetValue(key, out int number))
            {
                if (!NextValue.TryGetValue(typeof(T), out number))
                    number = Enum.GetValues(typeof(T)).Cast<object>().Max(v => Convert.ToInt32(v)) + 1;
                NextValue[typeof(T)] = number + 1;
                Values[key] = number;
            }
            return (T)Enum.ToObject(typeof(T), number);
        }
    }
}

namespace InscryptionAPI.Encounters
{
    public static class EncounterManager
    {
        /// <summary>
        /// The blueprint is only made here; the API's New also adds it to the pool of encounters by
        /// default.
        /// </summary>
        public static EncounterBlueprintData New(string name) => new EncounterBlueprintData { name = name };

        /// <summary>One turn of the named cards.</summary>
        public static List<EncounterBlueprintData.CardBlueprint> CreateTurn(params string[] cardNames) =>
            cardNames.Select(n => new EncounterBlueprintData.CardBlueprint { card = CardLoader.GetCardByName(n) }).ToList();

        public static EncounterBlueprintData SetDifficulty(this EncounterBlueprintData blueprint, int min, int max)
        {
            blueprint.minDifficulty = min;
            blueprint.maxDifficulty = max;
            return blueprint;
        }

        public static EncounterBlueprintData AddTurn(this EncounterBlueprintData blueprint, List<EncounterBlueprintData.CardBlueprint> turn)
        {
            blueprint.turns.Add(turn);
            return blueprint;
        }

        /// <summary>Appends the turns there are now again, that many times.</summary>
        public static EncounterBlueprintData DuplicateTurns(this EncounterBlueprintData blueprint, int times)
        {
            var turns = new List<List<EncounterBlueprintData.CardBlueprint>>(blueprint.turns);
            for (int i = 0; i < times; i++)
                foreach (var turn in turns) blueprint.turns.Add(new List<EncounterBlueprintData.CardBlueprint>(turn));
            return blueprint;
        }
    }

    public class FullOpponent
    {
        public Opponent.Type Id;
        public Type OpponentType;
        public string SpecialSequencerId;
        public List<Texture2D> NodeAnimation;
    }

    public static class OpponentManager
    {
        /// <summary>The game's final boss, then each opponent added.</summary>
        public static readonly List<FullOpponent> AllOpponents = new List<FullOpponent>
        {
            new FullOpponent { Id = Opponent.Type.LeshyBoss, OpponentType = typeof(LeshyBossOpponent), SpecialSequencerId = nameof(LeshyBattleSequencer) },
        };

        public static FullOpponent Add(string guid, string opponentName, string sequencerID, Type opponentType, List<Texture2D> nodeAnimation)
        {
            var opponent = new FullOpponent
            {
                Id = GuidManager.GetEnumValue<Opponent.Type>(guid, opponentName),
                OpponentType = opponentType, SpecialSequencerId = sequencerID, NodeAnimation = nodeAnimation,
            };
            AllOpponents.Add(opponent);
            return opponent;
        }
    }

    public class FullSpecialSequencer
    {
        public string Id;
        public Type SpecialSequencer;
    }

    public static class SpecialSequenceManager
    {
        /// <summary>The game's final boss sequencer, then each sequencer added.</summary>
        public static readonly List<FullSpecialSequencer> AllSpecialSequences = new List<FullSpecialSequencer>
        {
            new FullSpecialSequencer { Id = nameof(LeshyBattleSequencer), SpecialSequencer = typeof(LeshyBattleSequencer) },
        };

        public static FullSpecialSequencer Add(string guid, string name, Type sequencer)
        {
            var entry = new FullSpecialSequencer { Id = guid + "_" + name, SpecialSequencer = sequencer };
            AllSpecialSequences.Add(entry);
            return entry;
        }
    }
}

namespace InscryptionAPI.Regions
{
    public static class RegionManager
    {
        /// <summary>The game's three regions, each with its own boss.</summary>
        public static readonly List<RegionData> BaseGameRegions = new List<RegionData>
        {
            new RegionData { bosses = new List<Opponent.Type> { Opponent.Type.ProspectorBoss } },
            new RegionData { bosses = new List<Opponent.Type> { Opponent.Type.AnglerBoss } },
            new RegionData { bosses = new List<Opponent.Type> { Opponent.Type.TrapperTraderBoss } },
        };
    }
}

namespace InscryptionAPI.Card
{
    public static class CardManager
    {
        /// <summary>
        /// The mod prefix is ignored and the card is not added here; the API's New prefixes the
        /// name with it and adds the card to the game's cards, so here Add must be called as well.
        /// </summary>
        public static CardInfo New(string modPrefix, string name, string displayName, int attack, int health, string description = null) => new CardInfo
        {
            name = name, displayedName = displayName, baseAttack = attack, baseHealth = health, description = description,
        };

        /// <summary>The card joins the game's cards, so it is found by name.</summary>
        public static void Add(string modPrefix, CardInfo newCard) => CardLoader.AllData.Add(newCard);

        public static CardInfo SetPortrait(this CardInfo info, Texture2D portrait)
        {
            info.portraitTex = portrait;
            return info;
        }
    }
}

namespace InscryptionAPI.Items
{
    public class ResourceLookup
    {
        private UnityEngine.Object prefab;

        public void FromPrefab(GameObject prefab) { this.prefab = prefab; }
        public T Get<T>() where T : UnityEngine.Object => prefab as T;
    }
}

namespace InscryptionAPI.Masks
{
    public class CustomMask
    {
        public LeshyAnimationController.Mask ID;
        public string Name;
        public string TextureOverride;
        public MaskManager.ModelType ModelType;
        public Type BehaviourType;

        public CustomMask SetModelType(MaskManager.ModelType modelType)
        {
            ModelType = modelType;
            return this;
        }

        public CustomMask SetMaskBehaviour(Type behaviourType)
        {
            BehaviourType = behaviourType;
            return this;
        }
    }

    public class MaskBehaviour : MonoBehaviour
    {
        public CustomMask MaskData;
        public virtual void Initialize(CustomMask data) { MaskData = data; }
    }

    public static class MaskManager
    {
        public enum ModelType { FlatMask }

        public static readonly LeshyAnimationController.Mask NoMask = GuidManager.GetEnumValue<LeshyAnimationController.Mask>("cyantist.inscryption.api", "NoMask");
        /// <summary>The game's own masks, one for each of its mask values, all of the flat model type.</summary>
        public static readonly List<CustomMask> BaseMasks = Enum.GetValues(typeof(LeshyAnimationController.Mask)).Cast<LeshyAnimationController.Mask>()
            .Select(m => new CustomMask { ID = m, Name = m.ToString(), ModelType = ModelType.FlatMask }).ToList();
        public static readonly List<CustomMask> CustomMasks = new List<CustomMask>();
        public static readonly Dictionary<ModelType, ResourceLookup> TypeToPrefabLookup = new Dictionary<ModelType, ResourceLookup>
        {
            [ModelType.FlatMask] = FlatMaskPlaceholder(),
        };

        /// <summary>Blank placeholder for the game's own mask prefab, whose art can't be had here: an
        /// inactive quad, 0.8 high.</summary>
        private static ResourceLookup FlatMaskPlaceholder()
        {
            GameObject prefab = GameObject.CreatePrimitive(PrimitiveType.Quad);
            prefab.SetActive(false);
            prefab.transform.localScale = Vector3.one * 0.8f;
            var lookup = new ResourceLookup();
            lookup.FromPrefab(prefab);
            return lookup;
        }

        public static ModelType RegisterPrefab(string guid, string name, ResourceLookup prefab)
        {
            ModelType type = GuidManager.GetEnumValue<ModelType>(guid, name);
            TypeToPrefabLookup[type] = prefab;
            return type;
        }

        public static CustomMask Add(string guid, string name, string texturePath)
        {
            var mask = new CustomMask { ID = GuidManager.GetEnumValue<LeshyAnimationController.Mask>(guid, name), Name = name, TextureOverride = texturePath };
            CustomMasks.Add(mask);
            return mask;
        }
    }
}

namespace InscryptionAPI.Helpers.Extensions
{
    public static class BoardExtensions
    {
        public static List<PlayableCard> GetPlayerCards(this BoardManager manager, Func<PlayableCard, bool> filter = null) => CardsIn(manager.PlayerSlotsCopy, filter);
        public static List<PlayableCard> GetOpponentCards(this BoardManager manager, Func<PlayableCard, bool> filter = null) => CardsIn(manager.OpponentSlotsCopy, filter);

        /// <summary>The opponent's empty slots that pass the filter.</summary>
        public static List<CardSlot> GetOpponentOpenSlots(this BoardManager manager, Func<CardSlot, bool> filter = null) =>
            manager.OpponentSlotsCopy.FindAll(s => s.Card == null && (filter == null || filter(s)));

        public static IEnumerator CreateCardInSlot(this CardSlot slot, CardInfo info, float transitionLength = 0.1f, bool resolveTriggers = true) =>
            BoardManager.Instance.CreateCardInSlot(info, slot, transitionLength, resolveTriggers);

        private static List<PlayableCard> CardsIn(List<CardSlot> slots, Func<PlayableCard, bool> filter) =>
            slots.Where(s => s.Card != null).Select(s => s.Card).Where(c => filter == null || filter(c)).ToList();
    }
}
