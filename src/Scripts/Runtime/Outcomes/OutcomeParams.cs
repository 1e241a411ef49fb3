namespace CryingSuns.Outcomes
{
	public enum OutcomeFeedbackType
	{
		Positive,
		Negative,
		Warning,
		None
	}

	/// <summary>
	/// Specifies the type of item modified/selected/transfered
	/// </summary>
	[System.Flags]
	public enum OutcomeItemType
	{
		Fuel,
		Scrap,
		Commando,
		Fight,
		Event,
		BattleshipWeapon,
		Officer,
		Squadron,
		WreckSquadron,
		HurtOfficer,
		KillOfficer,
		HullChange,
		AuxiliarySystem,
		HealOfficer,
		HealSquadron,
		Upgrade,
		AlertChange,
		ScrapStolen,
		Quest
	}
}
