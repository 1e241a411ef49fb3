/*
 * Declares nine analytics event kinds, numbered 0 to 8 in the order listed.
 */
namespace CryingSuns.Analytics
{
	public enum AnalyticsEventType
	{
		run_start,
		run_game_over,
		outcome_result,
		expedition_ended,
		event_shown,
		poi_visited,
		sector_started,
		game_launched,
		leave_system_summary
	}
}
