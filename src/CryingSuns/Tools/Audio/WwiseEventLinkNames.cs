/*
 * Enumerates named links as integer-valued enum members, with no behavior. Most members take the
 * previous value plus one, but explicit assignments restart the count at several points. This
 * leaves gaps (29 to 31, 169, 174, 195 to 199, 317 to 999) and puts some members out of source
 * order. Checked member by member, no two members share a value. Region directives have no effect
 * on values. A member's value depends only on the nearest explicit assignment above it and on how
 * many members lie between. Inserting or removing a line therefore shifts every implicit value
 * after it, up to the next explicit one.
 */
namespace CryingSuns.Tools.Audio
{
    public enum WwiseEventLinkNames
    {
#region COMPONENT
        /// <summary>
        /// COMPONENT_LINK is the first member, so its value is 0, the same value a
        /// default-initialised field of this enum holds.
        /// </summary>
        COMPONENT_LINK,
        #endregion COMPONENT

        #region REGION
        /// <summary>
        /// Values count up from 1 here. DialogCenterBubbleBuilding is 1, and
        /// ExpeditionStartPreparation, the last member before the jump, is 28.
        /// </summary>
        DialogCenterBubbleBuilding,
        DialogCenterBubbleDeconstructing,
        DialogTextStart,
        DialogTextStop,
        DialogFastForwardStart,
        DialogFastForwardStop,
        OfficerDies,
        HullRepaired,
        ExpeditionStart,
        ExpeditionCommandoDies,
        ExpeditionDanger1,
        ExpeditionDanger2,
        ExpeditionDanger3,
        ExpeditionSituationWin,
        ExpeditionFails,
        ExpeditionSucceeds,
        CommandCenterMusicNormal,
        CommandCenterMusicHostile,
        FightBattleshipCriticalAddedPlayer,
        FightOfficerAction,
        FightRegular,
        FightDeploy,
        FightPaused,
        FightVictory,
        FightDefeat,
        ExpeditionStartButtonClick,
        ExpeditionAbortPreparation,
        ExpeditionStartPreparation,
        /// <summary>
        /// Explicitly 32, so no member has 29, 30 or 31. The implicit run continues from here to
        /// OfficerHovered at 122.
        /// </summary>
        ExpeditionSkillMatchingStartComputing = 32,
        ExpeditionHoverOfficer,
        ExpeditionSelectOfficer,
        FightBattleshipCriticalRemovedPlayer,
        FightBattleshipCriticalAddedEnemy,
        FightBattleshipCriticalRemovedEnemy,
        FightBattleshipHullPartDestroyedPlayer,
        FightBattleshipHullPartDestroyedEnemy,
        FightEnergyWonPlayer,
        FightEnergyBlockedPlayer,
        FightEnergyUnBlockedPlayer,
        FightEnergyLostPlayer,
        FightSelectSquadronPlayerAction,
        FightSelectWeaponPlayerAction,
        FightValidateSquadronMoveOrChasePlayerAction,
        FightValidateWeaponShotPlayerAction,
        FightUnselectPlayerAction,
        FightWeaponReadyToFireAfterCooldown,
        CruiserMoveStartInHighQuantity,
        CruiserMoveStop,
        FighterMoveStartInHighQuantity,
        FighterMoveStop,
        DroneMoveStartInHighQuantity,
        DroneMoveStop,
        CruiserMoveStartInMediumQuantity,
        FighterMoveStartInMediumQuantity,
        DroneMoveStartInMediumQuantity,
        CruiserMoveStartInLowQuantity,
        FighterMoveStartInLowQuantity,
        DroneMoveStartInLowQuantity,
        FightBattleshipHullPartTakeDamagePlayer,
        FightBattleshipHullPartTakeDamageEnemy,
        FightBattleshipHullPartHealDamagePlayer,
        FightBattleshipHullPartHealDamageEnemy,
        ExpeditionStartMovingOnPath,
        ExpeditionStopMovingOnPath,
        ExpeditionStartSituationInProgressFeedback,
        ExpeditionStopSituationInProgressFeedback,
        ExpeditionStartRadarMovement,
        ExpeditionStopRadarMovement,
        DialogIdahoTextStart,
        DialogKalibanTextStart,
        ResourceWinCommandos,
        ResourceLoseCommandos,
        ResourceWinFuel,
        ResourceLoseFuel,
        ResourceWinScrap,
        ResourceLoseScrap,
        ExpeditionStartBriefing,
        ExpeditionStopBriefing,
        ExpeditionTransportLanding,
        ExpeditionTransportLeaving,
        ExpeditionShowLandingEffectOnPlanet,
        ExpeditionStartRadarZoom,
        ExpeditionMapShowLandingPosition,
        ExpeditionSituationFail,
        ExpeditionCommandoInjured,
        ShopShow,
        ShopHide,
        DialogOfficerComTextStart,
        DialogExternalCommunicationTextStart,
        DialogChoiceHover,
        DialogChoiceValidated,
        DialogRiskyChoiceValidated,
        DialogConditionalChoiceValidated,
        NavigationStartPropagationWithLowHostility,
        NavigationSystemAlertRiseToHalfSuspicious,
        NavigationSystemAlertRiseToSuspicious,
        NavigationSystemAlertRiseToHostile,
        NavigationSystemHoverOutOfReach,
        NavigationSystemHoverNoFuel,
        NavigationSystemHoverReachable,
        NavigationDestinationValidated,
        NavigationEnterSystem,
        NavigationDestinationValidationFail,
        NavigationHideMap,
        NavigationShowMap,
        NavigationSystemAlertToAllied,
        DialogEntryValidatedByPlayer,
        NavigationStartPropagationWithHighHostility,
        NavigationStartPropagationWithMediumHostility,
        FightBoss,
        FightCriticityHigh,
        FightCriticityMedium,
        FightCriticityLow,
        ExpeditionRetreat,
        OfficerSelected,
        OfficerDeselected,
        ShipSelectionWindow,
        OfficerSelectionWindow,
        OfficerHovered,

        #region DIALOG TRIGGERED SOUNDS
        #region BIG EXPLOSIONS
        /// <summary>
        /// Set to 123, the value it would get anyway after OfficerHovered (122). Because it is
        /// pinned, adding one member anywhere in the run above would also make OfficerHovered 123,
        /// and the two would then share a value.
        /// </summary>
        DialogTriggeredSoundExplosionInternalSingleBig = 123,
        DialogTriggeredSoundExplosionInternalMultipleBig,
        DialogTriggeredSoundExplosionExternalSingleBig,
        DialogTriggeredSoundExplosionExternalMultipleBig,
        #endregion BIG EXPLOSIONS

        #region GAME GLOBAL SOUNDS
        DialogTriggeredSoundReactorPoweringOn,
        DialogTriggeredSoundReactorPoweringDown,
        DialogTriggeredSoundThrustersAtMaxPower,
        DialogTriggeredSoundShuttleLeavingTheBS,
        #endregion GAME GLOBAL SOUNDS

        #region SCENES BASED OR RANDOM SOUNDS
        DialogTriggeredSoundInterstitialJump,
        DialogTriggeredSoundManiacalLaughterMale,
        DialogTriggeredSoundFutureDoorOpen,
        DialogTriggeredSoundFutureDoorClose,
        DialogTriggeredSoundDepressurization,
        DialogTriggeredSoundAlert,
        DialogTriggeredSoundHacking,
        DialogTriggeredSoundBattleshipWeaponShooting,
        #endregion SCENES BASED OR RANDOM SOUNDS

        #region EXPEDITION GENERATED SOUNDS
        DialogTriggeredSoundWalkingBootsMultiple,
        DialogTriggeredSoundWalkingBootsSingle,
        DialogTriggeredSoundGunfireMultiple,
        DialogTriggeredSoundGunfireSingleSourceRepeat,
        DialogTriggeredSoundCreatureBigFar,
        DialogTriggeredSoundCreatureBigAvgDistance,
        DialogTriggeredSoundCreatureBigClose,
        DialogTriggeredSoundBrokenMemory,
        #endregion EXPEDITION GENERATED SOUNDS
        #endregion DIALOG TRIGGERED SOUNDS

        #region EVENTS START/END
        /// <summary>
        /// The count continues implicitly: EventStoryStart is 147, EventNormalEnd is 150 and
        /// EventBossStoryEndOfRunStart is 151.
        /// </summary>
        EventStoryStart,
        EventStoryEnd,
        EventNormalStart,
        EventNormalEnd,
        EventBossStoryEndOfRunStart,
        /// <summary>
        /// The values from here are explicit and out of order: 154, 155 and 156, then 152 and 153
        /// below. Together the block fills 147 to 156 with no repeat. A member added right after
        /// EventBossStoryEndOfRunStart would take 152 and collide with EventDefeatedBossStart.
        /// </summary>
        EventBossStoryEndOfSectorStart = 154,
        EventBossNormalEndOfRunStart = 155,
        EventBossNormalEndOfSectorStart = 156,
        /// <summary>
        /// EventDefeatedBossStart (152) and EventBossEnd (153) come after the 154 to 156 members in
        /// the source, but below them in value.
        /// </summary>
        EventDefeatedBossStart = 152,
        EventBossEnd = 153,
        #endregion EVENTS START/END
        #endregion REGION

        #region MENU EVENTS
        /// <summary>
        /// The explicit 157 restarts the count just past the event block's highest value, 156.
        /// GameRestart is therefore 158 and GameMenuButtonReturnToGame is 166.
        /// </summary>
        GameQuit = 157,
        GameRestart,
        GameMenuAppear,
        GameMenuDisappear,
        GameMenuEnter,
        GameMenuExit,
        GameMenuButtonRollover,
        GameMenuButtonQuit,
        GameMenuButtonRestart,
        GameMenuButtonReturnToGame,
        #endregion

        #region NEW TYPES
        /// <summary>
        /// Jumps to 170, leaving 169 unused. FightEnemySquadronDie is 171, FightKamikazeExplode is
        /// 172 and DialogTriggeredSoundSuckingAir is 173.
        /// </summary>
        FightPlayerSquadronDie = 170,
        FightEnemySquadronDie,
        FightKamikazeExplode,
        DialogTriggeredSoundSuckingAir,
        /// <summary>
        /// Set back to 167, which fills part of the gap after 166. This member is 167 and
        /// DialogTriggeredSoundNeoNCube is 168, both lower than the 170 to 173 members listed above
        /// them. Without this assignment it would take 174 instead.
        /// </summary>
        DialogTriggeredSoundOmniMainFrameAccess = 167,
        DialogTriggeredSoundNeoNCube,
        /// <summary>
        /// The explicit 175 skips 174. The count then runs unbroken through the frigate members
        /// (181 to 184) and ends at BossFinalExplosionStart, 194.
        /// </summary>
        RefuelSuccess = 175,
        NeoNNoRefuel,
        DialogTriggeredSoundRadioCommunication,
        DialogTriggeredSoundSingleRunningSteps,
        DialogTriggeredSoundMultipleRunningSteps,
        NeoNCubeShutdown,
        #endregion

        #region FRIGATES
        FrigateMoveStartInHighQuantity,
        FrigateMoveStartInMediumQuantity,
        FrigateMoveStartInLowQuantity,
        FrigateMoveStop,
        #endregion FRIGATES

        DialogTriggeredSoundGunfireOnce,
        GameMenuButtonReturnToStartMenu,
        CreditSceneStarted,
        CreditSceneEnded,
        AwakeningDialogSceneEnded,
        IntroVerticalTravellingSkip,
        AwakeningDialogAnimationSkip,
        AwakeningDialogSceneContinue,
        AwakeningDialogSceneNewGame,
        /// <summary>
        /// At 194 this is the last implicit value before the jump to 200, so 195 to 199 are unused.
        /// </summary>
        BossFinalExplosionStart,


        #region NEW AUDIO - MUSIC BATTLE
        /// <summary>
        /// The explicit 200 starts a run that stays implicit all the way to
        /// Fight_Notification_Appear at 316. For example, Mus_Battle_Boss_Story_PreFight is 209 and
        /// UI_Exp_ScanPlanet_Zoom is 217.
        /// </summary>
        MusicMood_Event_Story_Plot = 200,
        MusicMood_Event_Story_Solemn_Intense,
        MusicMood_Event_Story_Solemn_Calm,
        Music_GameOver,
        Music_MasterNode,
        Music_Oberon,
        Music_Omni,
        Music_Prison,
        Music_RebeccaPod,

        #endregion

        #region NEW AUDIO - BATTLE

        Mus_Battle_Boss_Story_PreFight,
        Mus_Battle_Boss_PreFight,
        Mus_Battle_Boss_Deployment,
        Mus_Battle_Boss_Defeat,
        Mus_Battle_Boss_Victory,
        Mus_Battle_Boss_Story_Deployment,
        Mus_Battle_Boss_Story_Victory,
        Mus_Battle_Boss_Story_Defeat,
        #endregion

        #region NEW AUDIO - EXPEDITION
        UI_Exp_ScanPlanet_Zoom,
        UI_Exp_ScanResult_Subscan_Completed,

        UI_Exp_ScanResult_Window_Open,

        UI_Exp_Event_Appear,
        UI_Exp_Event_Danger,
        UI_Exp_Event_ExtractionPoint,
        UI_Exp_Event_Disappear,
        UI_Exp_Event_Fail,

        UI_Exp_Artifact_Transmission_Start,
        UI_Exp_Artifact_Transmission_Stop,

        UI_Exp_Module_Transmission_Start,
        UI_Exp_Module_Transmission_Stop,

        Mus_Exp_Progress_1,
        Mus_Exp_Progress_2,
        Mus_Exp_Progress_3,

        UI_Exp_Intro,
        #endregion

        #region ARTEFACT

        /// <summary>
        /// Counting on from 200, ExpeditionArtefactWin is 233.
        /// </summary>
        ExpeditionArtefactWin,
        #endregion

        #region NEW AUDIO - UI
        UI_Toggle_Gen,
        UI_Validate_Gen,
        UI_Action_Impossible_Gen,
        UI_Buy_Item,
        #endregion

        #region NEW AUDIO - LOCAL SYSTEM MAP
        Local_System_Map_Appear,
        Local_System_Map_Disappear,
        Local_System_Map_Poi_Hover_On,
        Local_System_Map_Poi_Hover_On_Locked,
        Local_System_Map_Poi_Hover_Off,
        Local_System_Map_Poi_Validate,
        #endregion

        #region NEW AUDIO - OUTCOME PANEL
        Outcome_Panel_Appear,
        Outcome_Panel_Disappear,
        #endregion
        #region NEW AUDIO - ANOMALY
        Anomaly_Signal_Appear,
        Anomaly_Signal_Compute,
        Anomaly_Signal_Result_Neutral,
        #endregion
        /// <summary>
        /// These members sit outside any region but still take the next values, 249 to 251, after
        /// Anomaly_Signal_Result_Neutral at 248.
        /// </summary>
        UI_Toggle_Gen_Meta,
        UI_Validate_Gen_Meta,
        UI_Action_Impossible_Gen_Meta,

        #region NEW AUDIO - DOCK
        Dock_Hover_On,
        Dock_Hover_Off,
        Dock_Click,
        Dock_Click_Impossible,
        Dock_Hangar_Open,
        Dock_Hangar_Close,
        #endregion

        UI_Toggle_Light,
        Fight_Boss_Super_Weapon_Timeout,
        Fight_Boss_Super_Weapon_Activation,

        #region NEW INTERDICTION
        Fight_Incomming_Timeout,
        #endregion

        #region NEW INTERSTICE
        Interstice_Warmup,
        Interstice_In,
        Interstice_Out,
        Interstice_Speed,
        #endregion

        #region NEW FIGHT
        Fight_Critic_State_In,
        Fight_Critic_State_Out,
        Fight_LowLife_State_In,
        Fight_LowLife_State_Out,
        #endregion

        #region NEW FIGHT - DEPLOY
        Sfx_Fight_Squadron_Deploy_Enemy,
        Sfx_Fight_Squadron_Deploy_Player,
        #endregion

        #region NEW FIGHT - DEATH
        Sfx_Squadron_Destroyed_Enemy,
        Wea_Cannon_ChainReaction_Impact,
        Wea_SpaceBender_Impact,
        Sfx_Fight_Explosion,
        #endregion DEATH

        #region NEW NAV
        Travel_In_System_Start,
        Travel_In_System_Stop,
        UI_Run_Start,
        #endregion

        #region NEW ANOMALY
        Anomaly_Signal_Result_Negative,
        Anomaly_Signal_Result_Positive,
        #endregion

        #region NEW SELECTION
        Unlock_New_Officer,
        Unlock_New_Battleship,
        #endregion

        UI_Exp_Skill_Compute_Stop,

        #region NEW TUTORIAL
        Tutorial_Step_In,
        Tutorial_Step_Out,
        #endregion

        Battleship_Dying_Explosion,

        #region NEW DIALOG
        Dialog_Oberon_Text_Start,
        Dialog_Omni_Text_Start,
        Dialog_Boss_Text_Start,
        Dialog_Final_Boss_Text_Start,
        Dialog_Prisoner_Text_Start,
        Masternode_On,

        Masternode_Fail_Start,
        Masternode_Fail_Stop,
        Masternode_Flicker_Start,
        Masternode_Flicker_Stop,
        Masternode_Random_Start,
        Masternode_Random_Stop,
        Masternode_Transmission_Start,
        Masternode_Transmission_Stop,
        Masternode_Singularity,
        Oberon_Die,
        Idaho_Shoot_Oberon,
        DialogTriggeredSoundFinalChoice,
        DialogTriggeredSoundToMasterNode,
        DialogTriggeredSoundCrash,
        #endregion NEW DIALOG

        #region NEW CREDITS

        Omni_Kaliban_Apparition,
        Omni_Idaho_Apparition,
        Omni_Omni_Apparition,
        Omni_Kaliban_Quickening,
        Oberon_Idaho_Inhibitor,
        #endregion NEW CREDITS
        /// <summary>
        /// Standing between regions changes nothing: this member is 312, right after
        /// Oberon_Idaho_Inhibitor at 311.
        /// </summary>
        DialogTriggeredSoundOberonEndingNoDeath,

        /// <summary>
        /// The implicit run ends here, with Pre_Elyseum_trigger at 313 and
        /// Fight_Notification_Appear at 316. Implicit members added after it have room for 683
        /// values (317 to 999) before one would collide with Music_Earth_Ending.
        /// </summary>
        Pre_Elyseum_trigger,
        Folder_Open,
        Fight_EMP_Blast,
        Fight_Notification_Appear,

        /// <summary>
        /// All three are set explicitly to 1000, 1001 and 1002, although counting alone would give
        /// the last two those values. Writing all three pins them against edits above.
        /// </summary>
        Music_Earth_Ending = 1000,
        Music_Rebecca_Ending = 1001,
        Music_Emperor_Ending = 1002,
    }
}
