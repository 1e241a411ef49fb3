/*
 * Neutral big asteroid that takes space and blocks movement but cannot be attacked. Its hover
 * name, text and icon come from localisation keys and the Asteroid-big prefab's Image, and it is
 * only reported for removal once its state is beingRemoved.
 */
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using UnityEngine;
using UnityEngine.UI;

namespace CryingSuns.Fight
{
    [System.Serializable]
    public class HcoAsteroidBig : HexCellObject, IWithInfo
    {
        string IWithInfo.Name => i18n.t("cs.fight.hco.hover.asteroidBig.name");
        string IWithInfo.Info => i18n.t("cs.fight.hco.hover.asteroidBig.info");
        Sprite IWithInfo.Icon => GameConfig.ProdDefinitions.Prefabs.GetGameObject("Asteroid-big").GetComponent<Image>().sprite;



        public override bool ShouldBeRemoved => State == HcoState.beingRemoved;


        public HcoAsteroidBig() : base(PlayerStatus.Team.none, "asteroid-big")
        {
            canBeAttacked = false;
            isTakingSpace = true;
            isBlocking = true;
        }
    }
}
