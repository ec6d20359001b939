/*
 * Runs two checks on a private EventCenter when the MonoBehaviour starts. One adds, broadcasts and
 * removes parameterless listeners; the other broadcasts one int to two listeners. Each listener
 * adds into assertFlag, which is only set, never compared or logged.
 */
using UnityEngine;

public class EventCenterTest : MonoBehaviour
{
    #region EventType
    private enum TestEventType
    {
        A,
        B,
    }
    private EventCenter<TestEventType> eventCenter = new EventCenter<TestEventType>();
    private int assertFlag;
    #endregion
    private void Start()
    {
        // Both tests share eventCenter and assertFlag, so each test resets both first.
        TestAddRemoveCallBacks();
        TestAddMultiCallBacks();
    }

    private void TestAddRemoveCallBacks()
    {
        Debug.Log("TestAddRemoveCallBacks start");

        // 测试 添加 单个委托 对广播的影响
        assertFlag = 0;
        eventCenter.Clear();

        // 添加响应
        eventCenter.AddListener(TestEventType.A, OnEventA);
        // 触发事件
        eventCenter.Broadcast(TestEventType.A);
        // assertFlag加1
        // 移除响应
        eventCenter.RemoveListener(TestEventType.A, OnEventA);
        // 触发事件
        eventCenter.Broadcast(TestEventType.A);
        // assertFlag不变
        // 添加一个响应
        CallBack addTwo = () =>
        {
            assertFlag += 2;
        };
        // By the end of this test assertFlag is 3: 1 from OnEventA and 2 from addTwo, while the
        // broadcasts after each removal call nothing.
        eventCenter.AddListener(TestEventType.A, addTwo);
        // 触发事件
        eventCenter.Broadcast(TestEventType.A);
        // assertFlag加2
        // 移除响应
        eventCenter.RemoveListener(TestEventType.A, addTwo);
        // 触发事件
        eventCenter.Broadcast(TestEventType.A);

        Debug.Log("TestAddRemoveCallBacks end");
    }

    private void OnEventA()
    {
        assertFlag += 1;
    }

    private void TestAddMultiCallBacks()
    {
        Debug.Log("TestAddMultiCallBacks start");

        // 测试 添加 多个委托 对广播的影响
        assertFlag = 0;
        eventCenter.Clear();
        // 添加两个不同的响应
        CallBack<int> act1 = (int num) =>
        {
            assertFlag += num;
        };
        eventCenter.AddListener(TestEventType.B, act1);

        CallBack<int> act2 = (int num) =>
        {
            assertFlag += num * 2;
        };
        // Both listeners are CallBack<int>, so the type check passes; act1 runs before act2.
        eventCenter.AddListener(TestEventType.B, act2);
        // 执行一次事件，触发两个响应
        eventCenter.Broadcast(TestEventType.B, 1);
        // assertFlag =  1 + 1*2 = 3
        Debug.Log("TestAddMultiCallBacks end");
    }
}
