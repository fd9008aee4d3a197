/*
 * Tests GameVariables reads by enum and by name, and the Comparison, And and Or conditions built
 * on them. Each condition is a component made with TestScene.Make. Comparison objects get their
 * variable name, operator and constant set through public fields. And and Or objects take their
 * conditions from child objects. One frame is run after the objects are set up and before Evaluate
 * is called.
 */
using UnityEngine;
using Xunit;
using Condition;

// GameVariables by enum or name; Comparison, And, Or.
public class VariablesTests
{
    private GameVariables m_Variables;

    public VariablesTests()
    {
        TestScene.Reset();
        m_Variables = TestScene.Make<GameVariables>("GameVariables");
    }

    private Comparison MakeComparison(string variableName, Comparison.E_Operator op, float constant, Transform parent = null)
    {
        Comparison comparison = TestScene.Make<Comparison>("Comparison", parent);
        comparison.m_VariableName = variableName;
        comparison.m_Operator = op;
        comparison.m_Constant = constant;
        return comparison;
    }

    [Fact]
    public void VariablesAreReadByEnumOrByName()
    {
        m_Variables.SetValue(GameVariables.E_Var.TALK_COUNT_YANN, 2.5f);
        // An int value is read back as the float 3.0.
        m_Variables.SetValue(GameVariables.E_Var.TALK_COUNT_SOPHIE, 3);

        Assert.Equal(2.5f, m_Variables.GetValueFloat(GameVariables.E_Var.TALK_COUNT_YANN));
        // The float 2.5 reads back as 2 through GetValueInt.
        Assert.Equal(2, m_Variables.GetValueInt(GameVariables.E_Var.TALK_COUNT_YANN));
        Assert.Equal(3.0f, m_Variables.GetValueFloat(GameVariables.E_Var.TALK_COUNT_SOPHIE));
        // Reading by name gives the value formatted as "2.5".
        Assert.Equal("2.5", m_Variables.GetValueString("TALK_COUNT_YANN"));
        Assert.Equal(GameVariables.E_Var.TALK_COUNT_DALLAS, m_Variables.GetVariableFromName("TALK_COUNT_DALLAS"));
        Assert.Equal(0, m_Variables.GetValueInt(GameVariables.E_Var.TALK_COUNT_DALLAS)); // not set yet
        // Both an unknown name and null map to _INVALID rather than throwing, and reading an
        // unknown name as a string gives an empty string.
        Assert.Equal(GameVariables.E_Var._INVALID, m_Variables.GetVariableFromName("UNKNOWN"));
        Assert.Equal(GameVariables.E_Var._INVALID, m_Variables.GetVariableFromName(null));
        Assert.Equal(string.Empty, m_Variables.GetValueString("UNKNOWN"));
    }

    [Fact]
    public void ComparisonAppliesItsOperatorToTheNamedVariable()
    {
        m_Variables.SetValue(GameVariables.E_Var.TALK_COUNT_SELF, 3.0f);
        Comparison equal = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Equal, 3.0f);
        Comparison different = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Different, 3.0f);
        Comparison greater = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Greater, 3.0f);
        Comparison greaterEqual = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.GreaterEqual, 3.0f);
        // With the variable at 3, 3 < 4 holds, while 3 <= 2 in the next comparison does not.
        Comparison lesser = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Lesser, 4.0f);
        Comparison lesserEqual = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.LesserEqual, 2.0f);
        Comparison unknown = MakeComparison("UNKNOWN", Comparison.E_Operator.Equal, 0.0f);
        TestScene.Frames(1);

        Assert.True(equal.Evaluate());
        Assert.False(different.Evaluate());
        Assert.False(greater.Evaluate());
        Assert.True(greaterEqual.Evaluate());
        Assert.True(lesser.Evaluate());
        Assert.False(lesserEqual.Evaluate());
        Assert.True(unknown.Evaluate()); // an unknown name reads as 0
    }

    [Fact]
    public void AndOrReadTheirActiveChildConditions()
    {
        m_Variables.SetValue(GameVariables.E_Var.TALK_COUNT_SELF, 1.0f);
        And and = TestScene.Make<And>("And");
        Or or = TestScene.Make<Or>("Or");
        // With no child conditions, both And and Or evaluate to true.
        Assert.True(and.Evaluate());
        Assert.True(or.Evaluate()); // no active condition

        MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Equal, 1.0f, and.transform);
        Comparison falseInAnd = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Equal, 2.0f, and.transform);
        // With the variable at 1, 1 > 1 is false and 1 < 2 is true, so Or has one true child and
        // one false child.
        Comparison falseInOr = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Greater, 1.0f, or.transform);
        Comparison trueInOr = MakeComparison("TALK_COUNT_SELF", Comparison.E_Operator.Lesser, 2.0f, or.transform);
        TestScene.Frames(1);

        Assert.False(and.Evaluate());
        Assert.True(or.Evaluate());

        // A disabled component and an inactive object are both left out. And is then true with
        // only its matching child left, and Or is false with only 1 > 1 left.
        falseInAnd.enabled = false;
        trueInOr.gameObject.SetActive(false);
        Assert.True(and.Evaluate());
        Assert.False(or.Evaluate());
    }
}
