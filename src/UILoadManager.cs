// New copies of the list-row prefabs under Resources/uiprefab.
using UnityEngine;

public static class UILoadManager
{
    public static GameObject get(string prefab) => GameObjectUtility.Instance.CreateGameObject("uiprefab/" + prefab, null);
}

// A list row: Toggle with PropogateDrag, "front" icon, "InputField" name field.
public static class CustomToggle_manager
{
    public static GameObject get() => UILoadManager.get("CustomToggle");
}

// A row of the expression-mapping list, carrying ExpMapperObj.
public static class ExpMapperObj_manager
{
    public static GameObject get() => UILoadManager.get("ExpMapperObj");
}
