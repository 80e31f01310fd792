using UnityEngine;
using System.Collections.Generic;
using System;
using GameRules;

public class VisualCombatObject : MonoBehaviour
{
    private enum CombatObjectModel : byte
    {
        None,
        Arrow,
        DistArrow,
        SupportObject
    }

    private enum CombatObjectType : byte
    {
        None,
        Main,
        Support,
        Attacked
    }

    [SerializeField]
    private GameObject m_prefabSupportStack;
    [SerializeField]
    private GameObject m_prefabAttackedStack;
    [SerializeField]
    private GameObject m_prefabArrow;
    [SerializeField]
    private GameObject m_prefabDistArrow;

    [SerializeField]
    private float MinScaleFar = 0.3f;

    [SerializeField]
    private float MaxScaleFar = 1f;

    [SerializeField]
    private float MinScaleClose = 0.30f;

    [SerializeField]
    private float MaxScaleClose = 1.0f;

    [SerializeField]
    private float MinAtt = 2.0f;

    [SerializeField]
    private float MaxAtt = 50.0f;

    [SerializeField]
    private float ProximityHeight = 0.2f;
    [SerializeField]
    private float SupportHeight = 0.02f;
    [SerializeField]
    private float UnitFarHeight = 2f;

    private Dictionary<StackLogic, GameObject> m_otherAttackingStacks = new Dictionary<StackLogic, GameObject>();
    private Dictionary<StackLogic, GameObject> m_proximityStacksArrow = new Dictionary<StackLogic, GameObject>();
    private Dictionary<StackLogic, GameObject> m_distanceStacksArrow = new Dictionary<StackLogic, GameObject>();
    private Queue<GameObject> m_supportObjectPool = new Queue<GameObject>();
    private Queue<GameObject> m_proximityArrowObjectPool = new Queue<GameObject>();
    private Queue<GameObject> m_distArrowObjectPool = new Queue<GameObject>();
    private StackLogic m_attackedStack = null;
    private GameObject m_objectAttackedStack = null;

    public float GetArrowScale(float force)
    {
        float percent = 100.0f * (Mathf.Clamp(force, MinAtt, MaxAtt) - MinAtt) / (MaxAtt - MinAtt);
        return (MaxScaleClose - MinScaleClose) * percent / 100 + MinScaleClose; 
    }

    public float GetFarArrowScale(float force)
    {
        float percent = 100.0f * (Mathf.Clamp(force, MinAtt, MaxAtt) - MinAtt) / (MaxAtt - MinAtt);
        return (MaxScaleFar - MinScaleFar) * percent / 100 + MinScaleFar;
    }

    public float GetHorizontalArrowScale(float dist)
    {
        float min = 0.6f;
        float max = 1f;
        float minDist = 18f;
        float maxDist = 20f;

        float percent = 100.0f * (Mathf.Clamp(dist, minDist, maxDist) - minDist) / (maxDist - minDist);
        return (max - min) * percent / 100 + min;
    }

    public void SetTargetStack(StackLogic targetStack)
    {
        m_attackedStack = targetStack;
    }

    public void AttachObjectMainStack(StackLogic stackLogic, float force, bool proximity)
    {
        if (stackLogic == null)
        {
            throw new Exception("Can not instantiate, StackLogic is null");
        }

        if (m_distanceStacksArrow.ContainsKey(stackLogic) || m_proximityStacksArrow.ContainsKey(stackLogic))
            return;

        MapCoordinate mapCoordinate = stackLogic.GetCoordinates();

        GameObject arrowObject = null;

        if (proximity)
        {
            arrowObject = InstantiateProximityArrow(mapCoordinate);
            if (!m_proximityStacksArrow.ContainsKey(stackLogic))
            {
                m_proximityStacksArrow.Add(stackLogic, arrowObject);
            }
        }
        else
        {
            arrowObject = InstantiateDistanceArrow(mapCoordinate);
            if (!m_distanceStacksArrow.ContainsKey(stackLogic))
            {
                m_distanceStacksArrow.Add(stackLogic, arrowObject);
            }
        }

        Vector3 direction = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(m_attackedStack.GetCoordinates()) - WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(stackLogic.GetCoordinates());
        direction.y = 0;
        arrowObject.transform.rotation = Quaternion.LookRotation(direction);
        arrowObject.transform.localScale = new Vector3(proximity ? GetArrowScale(force) : GetFarArrowScale(force), arrowObject.transform.localScale.y, arrowObject.transform.localScale.z);
    }

    public void AttachObjectSupportStack(StackLogic stackLogic, float force, bool proximity)
    {
        if (stackLogic == null)
        {
            throw new Exception("Can not instantiate, StackLogic is null");
        }

        MapCoordinate mapCoordinate = stackLogic.GetCoordinates();
        GameObject arrowObject = null;
        if (!m_otherAttackingStacks.ContainsKey(stackLogic))
        {
            m_otherAttackingStacks.Add(stackLogic, InstantiateSupportStackCombatObject(mapCoordinate));
        }

        if (proximity || mapCoordinate.DistanceTo(m_attackedStack.GetCoordinates()) == 1f)
        {
            if (!m_proximityStacksArrow.ContainsKey(stackLogic))
            {
                arrowObject = InstantiateProximityArrow(mapCoordinate);
                m_proximityStacksArrow.Add(stackLogic, arrowObject);
            }
            else
            {
                arrowObject = m_proximityStacksArrow[stackLogic];
            }
        }
        else
        {
            if (!m_distanceStacksArrow.ContainsKey(stackLogic))
            {
                arrowObject = InstantiateDistanceArrow(mapCoordinate);
                m_distanceStacksArrow.Add(stackLogic, arrowObject);
            }
            else
            {
                arrowObject = m_distanceStacksArrow[stackLogic];
            }
        }

        Vector3 direction = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(m_attackedStack.GetCoordinates()) - WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(stackLogic.GetCoordinates());
        arrowObject.transform.rotation = Quaternion.LookRotation(direction);
        arrowObject.transform.localScale = new Vector3(proximity ? GetArrowScale(force) : GetFarArrowScale(force), arrowObject.transform.localScale.y, arrowObject.transform.localScale.z);
        if (!proximity && arrowObject.transform.position == WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(stackLogic.GetCoordinates()) + Vector3.up * UnitFarHeight)
        {
            Debug.Log("magnitude: " + direction.magnitude + " bounds: " + arrowObject.renderer.bounds.size);
            arrowObject.transform.localScale = new Vector3(arrowObject.transform.localScale.x, arrowObject.transform.localScale.y, arrowObject.transform.localScale.z * GetHorizontalArrowScale(direction.magnitude));
            arrowObject.transform.position += direction.normalized * 3f;
        }
    }

    public void AttachObjectAttackedStack(StackLogic stackLogic)
    {
        if (stackLogic == null)
        {
            throw new Exception("Can not instantiate, StackLogic is null");
        }

        MapCoordinate mapCoordinate = stackLogic.GetCoordinates();
        m_attackedStack = stackLogic; 
        InstantiateAttackedStackCombatObject(mapCoordinate);  
    }

    private GameObject CustomInstantiate(GameObject prefab, CombatObjectModel model)
    {
        GameObject combatObject = null;
        Queue<GameObject> queue = null;
        switch (model)
        {
            case CombatObjectModel.Arrow:
                queue = m_proximityArrowObjectPool;
                break;
            case CombatObjectModel.SupportObject:
                queue = m_supportObjectPool;
                break;
            case CombatObjectModel.DistArrow:
                queue = m_distArrowObjectPool;
                break;
        }
        if (queue.Count == 0)
        {
            combatObject = Instantiate(prefab) as GameObject;
            combatObject.renderer.sharedMaterial.renderQueue = 2986;
        }
        else
        {
            combatObject = queue.Dequeue();
            combatObject.SetActive(true);
        }
        return combatObject;
    }

    public void RemoveArrowObject(StackLogic stackLogic)
    {
        if (m_proximityStacksArrow.ContainsKey(stackLogic))
        {
            GameObject arrowObject = m_proximityStacksArrow[stackLogic];
            m_proximityStacksArrow.Remove(stackLogic);
            FreeArrowObject(arrowObject, CombatObjectModel.Arrow);
        }
    }

    public void RemoveDistArrowObject(StackLogic stackLogic)
    {
        if (m_distanceStacksArrow.ContainsKey(stackLogic))
        {
            GameObject arrowObject = m_distanceStacksArrow[stackLogic];
            m_distanceStacksArrow.Remove(stackLogic);
            FreeArrowObject(arrowObject, CombatObjectModel.DistArrow);
        }
    }

    public void RemoveSupportObject(StackLogic stackLogic)
    {
        if (m_otherAttackingStacks.ContainsKey(stackLogic))
        {
            GameObject supportObject = m_otherAttackingStacks[stackLogic];
            m_otherAttackingStacks.Remove(stackLogic);
            FreeSupportObject(supportObject);
        }
    }

    public void HideAllObject(bool support = true)
    {
        if (support)
        {
            HideAllSupportObject();
        }
        HideAttackedStackObject();
        HideAllArrowObject();
        HideAllDistArrowObject();       
    }

    public void HideAllSupportObject()
    {
        if (m_otherAttackingStacks != null)
        {
            foreach (var kv in m_otherAttackingStacks)
            {
                FreeSupportObject(kv.Value);
            }
            m_otherAttackingStacks.Clear();
        }
    }

    public void HideAllArrowObject()
    {
        if (m_proximityStacksArrow != null)
        {
            foreach (var kv in m_proximityStacksArrow)
            {
                FreeArrowObject(kv.Value, CombatObjectModel.Arrow);
            }
            m_proximityStacksArrow.Clear();    
        }
    }

    public void HideAllDistArrowObject()
    {
        if (m_distanceStacksArrow != null)
        {
            foreach (var kv in m_distanceStacksArrow)
            {
                FreeArrowObject(kv.Value, CombatObjectModel.DistArrow);
            }
            m_distanceStacksArrow.Clear();    
        }
    }

    public void HideAttackedStackObject()
    {
        if (m_objectAttackedStack != null)
        {
            m_objectAttackedStack.SetActive(false);
        }
    }

    private void FreeArrowObject(GameObject arrowObject, CombatObjectModel model)
    {
        switch (model)
        {
            case CombatObjectModel.Arrow:
                m_proximityArrowObjectPool.Enqueue(arrowObject);
                break;
            case CombatObjectModel.DistArrow:
                m_distArrowObjectPool.Enqueue(arrowObject);
                break;
        }
        arrowObject.transform.localScale = (model == CombatObjectModel.Arrow ? m_prefabArrow : m_prefabDistArrow).transform.localScale;
        arrowObject.SetActive(false);
    }

    private void FreeSupportObject(GameObject supportObject)
    {
        m_supportObjectPool.Enqueue(supportObject);
        supportObject.transform.localScale = m_prefabSupportStack.transform.localScale;
        supportObject.SetActive(false);
    }

    private GameObject InstantiateProximityArrow(MapCoordinate mapCoordinate)
    {
        GameObject arrowGo = CustomInstantiate(m_prefabArrow, CombatObjectModel.Arrow); 
        Vector3 mp = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(mapCoordinate);
        Vector3 tp = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(m_attackedStack.GetCoordinates());
        Vector3 hp = (mp + tp) / 2;
        float height = Mathf.Max(mp.y, tp.y);
        hp.y = height + ProximityHeight;
        arrowGo.transform.position = hp;
        return arrowGo;
    }

    private GameObject InstantiateDistanceArrow(MapCoordinate mapCoordinate)
    {
        GameObject arrowGo = CustomInstantiate(m_prefabDistArrow, CombatObjectModel.DistArrow);
        Vector3 mp = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(mapCoordinate);
        Vector3 tp = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(m_attackedStack.GetCoordinates());
        float height = Mathf.Max(mp.y, tp.y);
        Vector3 hp = mp;
        hp.y = height + UnitFarHeight;
        arrowGo.transform.position = hp;
        return arrowGo;
    }

    private GameObject InstantiateSupportStackCombatObject(MapCoordinate mapCoordinate)
    {
        GameObject supportCo = CustomInstantiate(m_prefabSupportStack, CombatObjectModel.SupportObject); 
        Vector3 mp = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(mapCoordinate);
        Vector3 tp = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(m_attackedStack.GetCoordinates());
        float height = Mathf.Max(mp.y, tp.y);
        Vector3 hp = mp;
        hp.y = height + SupportHeight;
        supportCo.transform.position = hp;
        return supportCo;
    }

    private void InstantiateAttackedStackCombatObject(MapCoordinate mapCoordinate)
    {
        if (m_objectAttackedStack == null)
        {
            m_objectAttackedStack = Instantiate(m_prefabAttackedStack) as GameObject;
        } 
        m_objectAttackedStack.transform.position = WBGameSceneManager.GetSceneManager().m_mapManager.GetWorldPositionFromGridCoordinates(mapCoordinate) + Vector3.up * SupportHeight;
        m_objectAttackedStack.SetActive(true);
    }
}
