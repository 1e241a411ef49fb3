/*
 * LinkTo subscribes to a battleship's officer-list event, and each change runs RefreshCharacters.
 * That pass destroys the vizzes whose officer left, then instantiates one viz for each new officer
 * in the first slot that no viz is parented to. Every new viz's speaker visual routes pointer
 * enter, exit and select back into this controller, which updates hover and selection on the
 * vizzes and raises its own events. The last selection settings are stored, so vizzes created
 * later get the same enabled or disabled state as those already present.
 */
using System.Collections.Generic;
using CryingSuns.Dialogs;
using CryingSuns.Expedition;
using CryingSuns.PlayerStatus;
using UnityEngine;
using UnityEngine.Events;

namespace CryingSuns
{
    /// <summary>
    /// The command center's crew view: one officer viz per officer of the linked battleship, kept in step with its
    /// officer list, each in the first free officer slot. While the officers' selection is enabled, it relays the
    /// pointer on them: hovering (null once no officer is hovered) and clicking, which selects the officer or, if
    /// already selected, deselects it.
    /// </summary>
    public class AllCharactersController : MonoBehaviour
    {
        [SerializeField]
        private CommandCenterOfficerVizPrefab officerVizPrefab;
        [SerializeField]
        private Transform[] officerSlots;
        [SerializeField]
        private Transform bubbleHolder;
        [SerializeField]
        private DialogChoiceController dialogController;

        public event UnityAction<CommandCenterOfficerVizPrefab> OnCharacterHovered;
        public event UnityAction<CommandCenterOfficerVizPrefab> OnCharacterSelected;
        public event UnityAction<CommandCenterOfficerVizPrefab> OnCharacterAdded;
        public event UnityAction<CommandCenterOfficerVizPrefab> OnCharacterRemoved;

        /// <summary>
        /// The only record of which vizzes exist, in the order they were added. Slot occupancy is
        /// derived from these vizzes' parents.
        /// </summary>
        private readonly List<CommandCenterOfficerVizPrefab> characters = new List<CommandCenterOfficerVizPrefab>();
        private BattleshipState battleship;
        /// <summary>
        /// The last arguments of EnableOfficerSelection, kept so that AddCharacter can apply them
        /// to vizzes created after the call.
        /// </summary>
        private bool selectionEnabled;
        private bool showSelector;
        private bool isClickable;

        public IReadOnlyList<CommandCenterOfficerVizPrefab> Characters
        {
            get { return characters; }
        }

        public void LinkTo(BattleshipState _battleship)
        {
            // The old battleship is unsubscribed before the new one is stored, so its list changes
            // stop reaching this view. Passing null leaves the view unsubscribed, and the refresh
            // then removes every viz.
            if (battleship != null)
            {
                battleship.OnOfficerListChanged -= OnOfficerListChangedCb;
            }

            battleship = _battleship;
            if (battleship != null)
            {
                battleship.OnOfficerListChanged += OnOfficerListChangedCb;
            }

            RefreshCharacters();
        }

        public CommandCenterOfficerVizPrefab GetOfficerVizFromState(OfficerState _officer)
        {
            if (_officer == null)
            {
                return null;
            }

            // Linear search by reference on the linked officer state; an officer with no viz gives
            // null.
            foreach (CommandCenterOfficerVizPrefab character in characters)
            {
                if (character.LinkedOfficerState == _officer)
                {
                    return character;
                }
            }
            return null;
        }

        /// <summary>One of the officers that have that skill, at random; null if none has it.</summary>
        public CommandCenterOfficerVizPrefab GetRandomOfficerVizWithSkill(OfficerSkill _skill)
        {
            List<CommandCenterOfficerVizPrefab> candidates = new List<CommandCenterOfficerVizPrefab>();
            foreach (CommandCenterOfficerVizPrefab character in characters)
            {
                if (character.LinkedOfficerState.HasSkill(_skill))
                {
                    candidates.Add(character);
                }
            }

            if (candidates.Count == 0)
            {
                return null;
            }
            // The int overload of Random.Range excludes its upper bound, so with 3 candidates it
            // returns index 0, 1 or 2.
            return candidates[Random.Range(0, candidates.Count)];
        }

        public void EnableOfficerSelection(bool _showSelector = true, bool _isClickable = false)
        {
            selectionEnabled = true;
            showSelector = _showSelector;
            isClickable = _isClickable;

            foreach (CommandCenterOfficerVizPrefab character in characters)
            {
                character.EnableSelection(showSelector, isClickable);
            }
        }

        public void DisableOfficerSelection()
        {
            selectionEnabled = false;

            // Vizzes still hovered when selection is turned off are unhovered. A single null hover
            // event is then raised for all of them, so listeners drop whatever hover they were
            // showing.
            bool hadHoveredOfficer = false;
            foreach (CommandCenterOfficerVizPrefab character in characters)
            {
                character.DisableSelection();
                if (character.LinkedOfficerState.Hovered)
                {
                    character.UnHover();
                    hadHoveredOfficer = true;
                }
            }

            if (hadHoveredOfficer && OnCharacterHovered != null)
            {
                OnCharacterHovered(null);
            }
        }

        public void ShowOfficer(OfficerState _officer)
        {
            CommandCenterOfficerVizPrefab character = GetOfficerVizFromState(_officer);
            if (character != null)
            {
                character.ShowOfficerVisual();
            }
        }

        public void HideOfficer(OfficerState _officer)
        {
            CommandCenterOfficerVizPrefab character = GetOfficerVizFromState(_officer);
            if (character != null)
            {
                character.HideOfficerVisual();
            }
        }

        private void OnDestroy()
        {
            if (battleship != null)
            {
                // Drops the subscription so the battleship stops calling into a destroyed
                // controller.
                battleship.OnOfficerListChanged -= OnOfficerListChangedCb;
            }
        }

        private void OnOfficerListChangedCb(BattleshipState _battleship)
        {
            RefreshCharacters();
        }

        private void RefreshCharacters()
        {
            // With no battleship the officer list is empty, so the removal pass below takes out
            // every viz.
            List<OfficerState> officers = (battleship != null) ? battleship.Officers : new List<OfficerState>();

            // Iterates backward because RemoveCharacter removes from characters inside the loop;
            // going forward would skip the entry after each removal.
            for (int i = characters.Count - 1; i >= 0; i--)
            {
                if (!officers.Contains(characters[i].LinkedOfficerState))
                {
                    RemoveCharacter(characters[i]);
                }
            }

            // Removal runs first, so the slots of departed officers are already free when new
            // vizzes pick theirs. Officers that already have a viz keep it and its slot.
            foreach (OfficerState officer in officers)
            {
                if (GetOfficerVizFromState(officer) == null)
                {
                    AddCharacter(officer);
                }
            }
        }

        private void AddCharacter(OfficerState _officer)
        {
            // The slot is chosen before characters.Add below. Instantiating under the slot parents
            // the viz there, which is what marks the slot as taken for later calls.
            CommandCenterOfficerVizPrefab character = Instantiate(officerVizPrefab, GetFreeSlot());
            character.LinkTo(_officer, bubbleHolder, dialogController);

            CharacterBehaviour visual = character.SpeakerVisual;
            if (visual != null)
            {
                // Each lambda captures this viz, so the handlers know which viz fired; the event's
                // own argument is ignored.
                visual.OnCharacterPointerEntered += _ => OnCharacterPointerEnteredCb(character);
                visual.OnCharacterPointerExited += _ => OnCharacterPointerExitedCb(character);
                visual.OnCharacterSelected += _ => OnCharacterClickedCb(character);
            }

            // New vizzes follow the selection mode currently in force, so an officer who joins
            // mid-selection is selectable like the rest.
            if (selectionEnabled)
            {
                character.EnableSelection(showSelector, isClickable);
            }
            else
            {
                character.DisableSelection();
            }

            characters.Add(character);
            if (OnCharacterAdded != null)
            {
                OnCharacterAdded(character);
            }
        }

        private void RemoveCharacter(CommandCenterOfficerVizPrefab _character)
        {
            // The viz is taken out of the list and announced before it is destroyed, so
            // OnCharacterRemoved listeners still receive a live object.
            characters.Remove(_character);
            if (OnCharacterRemoved != null)
            {
                OnCharacterRemoved(_character);
            }
            Destroy(_character.gameObject);
        }

        private Transform GetFreeSlot()
        {
            // A slot counts as taken when any tracked viz has it as its direct parent. For
            // example, with slots A, B and C and vizzes under A and C, B is returned. If
            // officerSlots is null or every slot is taken, the viz goes under this controller's
            // own transform, where several vizzes can then share one parent.
            if (officerSlots != null)
            {
                foreach (Transform slot in officerSlots)
                {
                    bool taken = false;
                    foreach (CommandCenterOfficerVizPrefab character in characters)
                    {
                        if (character.transform.parent == slot)
                        {
                            taken = true;
                            break;
                        }
                    }
                    if (!taken)
                    {
                        return slot;
                    }
                }
            }
            return transform;
        }

        private void OnCharacterPointerEnteredCb(CommandCenterOfficerVizPrefab _character)
        {
            _character.Hover();
            if (OnCharacterHovered != null)
            {
                OnCharacterHovered(_character);
            }
        }

        private void OnCharacterPointerExitedCb(CommandCenterOfficerVizPrefab _character)
        {
            _character.UnHover();

            // After unhovering, the first viz still marked hovered is reported, or null if there
            // is none. Listeners therefore keep showing another hovered officer instead of
            // clearing the hover.
            CommandCenterOfficerVizPrefab stillHovered = null;
            foreach (CommandCenterOfficerVizPrefab character in characters)
            {
                if (character.LinkedOfficerState.Hovered)
                {
                    stillHovered = character;
                    break;
                }
            }

            if (OnCharacterHovered != null)
            {
                OnCharacterHovered(stillHovered);
            }
        }

        private void OnCharacterClickedCb(CommandCenterOfficerVizPrefab _character)
        {
            // Clicking the selected officer deselects it. Clicking any other officer first
            // deselects every other selected viz, so after this handler no other viz is selected.
            if (_character.LinkedOfficerState.Selected)
            {
                _character.Deselect();
            }
            else
            {
                foreach (CommandCenterOfficerVizPrefab character in characters)
                {
                    if (character != _character && character.LinkedOfficerState.Selected)
                    {
                        character.Deselect();
                    }
                }
                _character.Select();
            }

            // Raised in both cases with the clicked viz. Listeners read its
            // LinkedOfficerState.Selected to tell a selection from a deselection.
            if (OnCharacterSelected != null)
            {
                OnCharacterSelected(_character);
            }
        }
    }
}
