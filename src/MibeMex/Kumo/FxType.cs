/*
 * Names effect kinds, numbered from zero in declaration order.
 */
namespace MibeMex.Kumo
{
	public enum FxType
	{
		fire_flame,
		fire_smoke,
		white_smoke,
		drip_mud,
		drip_burned,
		drip_water,
		drip_snow,
		shiny,
		black_smoke,
		fire_flame_1st_plan,
		fire_smoke_1st_plan,
	}
}
