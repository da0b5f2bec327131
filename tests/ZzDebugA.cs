using System; using System.IO; using UnityEngine; using Xunit; using Version;
public class ZzDebugA {
  [Fact] public void dbg() {
    var m = typeof(UpdaterTests).GetMethod("app", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static);
    m.Invoke(null, new object[]{"", "<files version=\"1000\"/>"});
    UpdateData.installed("1002", "a.txt=file a");
    var go = TestEnv.launch();
    var lbl = GameObject.Find("DefalutLoad").transform.Find("par/parBg/LoadingTextLable").GetComponent<UILabel>();
    string last = null;
    for (int i = 0; i < 300; i++) { EngineHost.frame(0.1f); var f = typeof(VersionManager).GetField("m_instance", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static).GetValue(null) as VersionManager;
      string s = i + " " + (f==null?"-":f.state.ToString()) + " " + lbl.text + " " + string.Join(",", go.GetComponents<MonoBehaviour>().Length);
      if (s.Substring(s.IndexOf(' ')) != last) { Console.WriteLine(s); last = s.Substring(s.IndexOf(' ')); } }
  }
}
