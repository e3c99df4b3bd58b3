/*
 * A lazily created shared hub that passes each eat event to EatObjectHandler; the empty default
 * lambda lets DoEatObject invoke it with no subscribers.
 */
using Battle.CellsControllers;

public class ObjectEater
{
    public delegate void EatObject(ICell cell, object food);
    
    private static ObjectEater instance;
    public static ObjectEater Instance
    {
        get
        {
            if (instance == null) instance = new ObjectEater();
            return instance;
        }
    }

    public void DoEatObject(ICell cell, object food)
    {
        EatObjectHandler.Invoke(cell, food);
    }

    public EatObject EatObjectHandler = (a, b) => {  };
}
