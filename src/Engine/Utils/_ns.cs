namespace Engine.Utils { }
