/*
 * Defines an auxiliary system asset whose name, description and localization key all come from its
 * serialized AuxiliarySystemType, so two assets with the same type show the same text.
 */
using CryingSuns.PlayerStatus;
using UnityEngine;

namespace CryingSuns
{
	[CreateAssetMenu(fileName = "default Auxiliary system", menuName = "Crying Suns/Definitions/Auxiliary System")]
	public class AuxiliarySystemDefinition : GenericDefinitionWithIcon, PlayerStatus.IAuxiliarySystem, IDefinitionI18n
	{
		[SerializeField]
		private AuxiliarySystemType type;
		
		public AuxiliarySystemType Type => type;

		public string I18nNameKey => type.GetNamedKey();

		public string I18nDescription => type.GetTranslatedDescription();
		public string I18nName => type.GetTranslatedName();
		/// <summary>
		/// Every auxiliary system reports Team.all, whatever its type.
		/// </summary>
		public Team Team => PlayerStatus.Team.all;

		public AuxiliarySystemDefinition GetDefinition() => this;


        public GenericDefinition GetGenericDefinition() => GetDefinition();
	}
}
