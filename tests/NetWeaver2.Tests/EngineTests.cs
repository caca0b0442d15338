/*
 * Checks that InitDataBindings, on an engine whose knowledge base KnowledgeBaseTests.Build fills,
 * rejects an output parameter naming an unknown topic with eeTopicsNotFoundInParameterList.
 */
using EMDS.API;
using NetWeaver2.Engine;

namespace NetWeaver2.Tests;

[Collection("Session")]
public class EngineTests
{
    [Fact]
    public void InitDataBindingsRejectsUnknownTopics()
    {
        var engine = new NetWeaverEngine();
        KnowledgeBaseTests.Build(engine.KB);
        var bad = new EMDSParameters { new EMDSParameter { modelTopicName = "nope", IsOutput = true } };
        Assert.Equal(EMDSErrorInfo.eeTopicsNotFoundInParameterList, engine.InitDataBindings(bad).ErrorNumber);
    }
}
