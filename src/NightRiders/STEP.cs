/*
 * Lists the states AppMain switches between; NONE marks that no change is pending.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;

namespace NightRiders
{
	// State of this demo.
	public enum STEP
	{
		NONE,
		HOME,
		STAR,
		RACE_COURSE,
		RACE_TRACK,
		RACE,
		END,
		ALL=999,
	}
}
