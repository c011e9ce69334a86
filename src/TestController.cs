/*
 * On Awake, it publishes its dependencies to Ctx; the test button starts placing a new rectangle
 * placeable.
 */
using Game.Context;
using Game.Controller;
using Game.Placeables.Definitions;

namespace Game
{
    public class TestController : AbstractController {

    	protected override void Awake()
    	{
    		base.Awake();
    		Ctx.ContextChanged(Deps);
    	}

    	public void TestButtonClicked()
        {
    		Deps.PlaceableController.ToPlace(new RectanglePlaceableDefinition());
    	}
    }
}
