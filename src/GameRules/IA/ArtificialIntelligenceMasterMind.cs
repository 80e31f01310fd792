using System;
using System.Collections.Generic;

namespace GameRules.IA
{
    public enum IaState { DoNothing }

    public class ArtificialIntelligenceMasterMind
    {
        public Dictionary<WBAction, float> ResultActions = new Dictionary<WBAction, float>();

        public void ExecuteRootNode() { throw new NotImplementedException("gap"); }
        public void PrepareIAScenarioLogicCopy() { throw new NotImplementedException("gap"); }
    }
}
