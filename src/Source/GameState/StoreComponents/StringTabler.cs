/*
 * Fills a label from a named string table and key, with optional parameters, loading the tables on
 * first use.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StringTabler : MonoBehaviour
{
  public UILabel Target;
  public string Table;
  public string Key;
  public string[] Params;
  public bool ApplyNow;

  private void Start()
  {
    Apply();
    Destroy(this);
  }

  private void Update()
  {
    if (ApplyNow)
    {
      Apply();
      ApplyNow = false;
    }
  }

  public void Apply()
  {
    if (Target == null || string.IsNullOrEmpty(Table) || string.IsNullOrEmpty(Key))
      return;

    if (!StringTables.IsInitialized)
      StringTables.LoadTables();

    StringTable table = StringTables.GetTableByName(Table.ToLower());
    if (Params != null && Params.Length > 0)
      Target.text = table[Key, Params];
    else
      Target.text = table[Key];
  }
}
