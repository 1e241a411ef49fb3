/*
 * Base class for auxiliary systems mounted on a battleship. It keeps the system type and owning
 * BattleshipState, and derives the definition, ID, names and team from them. Empty virtual hooks
 * cover activation, per-frame update, deactivation and fight setup and cleanup. ParamInt1 holds
 * one integer that Load restores.
 */
using CryingSuns.Fight;
using CryingSuns.Tools.Internationalization;

namespace CryingSuns.PlayerStatus {
    public abstract class AuxiliarySystem : IAuxiliarySystem, IUpdatable {
        public AuxiliarySystemType Type { get; private set; }
        public AuxiliarySystemDefinition Definition {
            get {
                return Type.Definition();
            }
        }

        public GenericDefinition GetGenericDefinition() {
            return Definition;
        }

        protected BattleshipState battleshipState;
        public Team Team {
            get {
                return battleshipState.Team;
            }
        }
        public string Id {
            get {
                return Definition.Id;
            }
        }
        public int ParamInt1 { get; protected set; }

        public string I18nName { get { return Definition.I18nName; } }
        /// <summary>
        /// The description comes from the definition's type, which is given this instance so the
        /// text can use its state.
        /// </summary>
        public string I18nDescription { get { return Definition.Type.GetTranslatedDescription(this); } }

        public AuxiliarySystem(AuxiliarySystemType _type, BattleshipState _state) {
            this.battleshipState = _state;
            this.Type = _type;
        }

        public virtual void Activate() { }
        public virtual void Update(float _deltaTime) { }
        public virtual void Deactivate() { }

        public virtual void InitForFight(BattleshipStateForFight _battleshipStateForFight) { }
        public virtual void CleanAfterFight(BattleshipStateForFight _battleshipStateForFight) { }

        public AuxiliarySystemDefinition GetDefinition() {
            return Definition;
        }

        /// <summary>
        /// Get the id in all the aux system of the same type
        /// </summary>
        public int GetTypeIndex() {
            // Starts at -1 so the first system of this type counts as 0, and counts same-type
            // systems up to and including this one. With [A:X, B:Y, C:X], C gives 1 and A gives 0.
            // If this system is not in the list, the result is the number of same-type systems
            // minus one.
            int foundIndex = -1;
            foreach (var otherAuxSystem in battleshipState.AuxiliarySystems) {
                if (otherAuxSystem.Type == Type) {
                    foundIndex++;
                }
                if (otherAuxSystem == this) {
                    break;
                }
            }
            return foundIndex;
        }

        /// <summary>
        /// Only sets ParamInt1, so it can be called before or after activation.
        /// </summary>
        public void Load(int _paramInt1) {
            ParamInt1 = _paramInt1;
        }
    }
}
