/*
 * A Timeline clip asset that makes a character play one named animation. CreatePlayable resolves
 * the exposed CharacterBehaviour reference through the graph's resolver and passes it, with the
 * asset itself, to a private playable behaviour. On its first PrepareFrame, that behaviour calls
 * TryPlayAnimation with the asset's name and random-variant setting.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace CryingSuns {
    public class CharacterBehaviourPlayableAsset : PlayableAsset {
        [SerializeField] private ExposedReference<CharacterBehaviour> characterBehaviour;
        [SerializeField] private string animationName;
        [SerializeField] private bool useRandomAnimation = true;
        
        private class CharacterBehaviourPlayableBehaviour : PlayableBehaviour {
            public CharacterBehaviourPlayableAsset playableAsset;
            public CharacterBehaviour characterBehaviour;

            /// <summary>
            /// Never reset, so each created playable starts the animation once, not on every frame
            /// and not again after seeking back.
            /// </summary>
            private bool triggered = false;
            
            public override void PrepareFrame(Playable playable, FrameData info) {
                if (!this.triggered) {
                    this.characterBehaviour.TryPlayAnimation(this.playableAsset.animationName,
                        this.playableAsset.useRandomAnimation);
                    this.triggered = true;
                }
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            ScriptPlayable<CharacterBehaviourPlayableBehaviour> playable =
                ScriptPlayable<CharacterBehaviourPlayableBehaviour>.Create(graph);
            CharacterBehaviourPlayableBehaviour behaviour = playable.GetBehaviour();
            behaviour.playableAsset = this;
            behaviour.characterBehaviour = characterBehaviour.Resolve(graph.GetResolver());
            return playable;
        }
    }
}
