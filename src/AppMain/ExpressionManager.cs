namespace AppMain
{
    // Plays the user-made expressions on the face AIHandler drives the role with.
    public static class ExpressionManager
    {
        public static void playCreateExp(int index)
        {
            if (ExpressionData.data == null) ExpressionData.Json2Instance();
            var exps = ExpressionData.data.createsExps;
            if (index < 0 || index >= exps.Count || exps[index].expbs.Count == 0) return;
            AIHandler.ReSetFaceExpression(0);
            var bss = exps[index].expbs[0].bss;
            for (int i = 0; i < bss.Count; i++) AIHandler.SetFaceExpression(0, i, bss[i].value);
        }
    }
}
