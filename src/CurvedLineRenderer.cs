/*
 * Draws a quadratic Bezier curve with the LineRenderer on the same object, taking child
 * CurvedLinePoint transforms as control points. GetPoints gathers their world positions and
 * SetPointsToLine samples the curve into the LineRenderer. Update repeats both steps every frame
 * while DrawLine is set, and Draw runs them once on demand.
 */
using System.Collections.Generic;
using Snow.Utils;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class CurvedLineRenderer : Singleton<CurvedLineRenderer>
{
    public int VertexCount = 12;
    CurvedLinePoint[] linePoints = new CurvedLinePoint[0];
    Vector3[] linePositions = new Vector3[0];
    Vector3[] linePositionsOld = new Vector3[0];

    public bool DrawLine { get; set; }

    // Update is called once per frame
    public void Update ()
    {
        if(DrawLine)
        {
            GetPoints();
            SetPointsToLine();
        }
    }

    public void Draw()
    {
        GetPoints();
        SetPointsToLine();
    }

    void GetPoints ()
    {
        linePoints = GetComponentsInChildren<CurvedLinePoint>();

        linePositions = new Vector3[linePoints.Length];

        for (int i = 0; i < linePoints.Length; i++)
        {
            linePositions[i] = linePoints[i].transform.position;
        }
    }

    void SetPointsToLine ()
    {
        // Resizes the comparison buffer when the point count changes, so the loop below can index
        // both arrays with the same bounds.
        if (linePositionsOld.Length != linePositions.Length)
        {
            linePositionsOld = new Vector3[linePositions.Length];
        }

        bool pointsMoved = false;

        for (int i = 0; i < linePositions.Length; i++)
        {
            // Any position that differs from the stored copy marks the curve for rebuilding. If
            // none differ, the LineRenderer keeps its current vertices.
            if (linePositions[i] != linePositionsOld[i])
            {
                pointsMoved = true;
            }
        }

        if(pointsMoved)
        {
            LineRenderer lineRenderer = GetComponent<LineRenderer>();
            List<Vector3> pointList = new List<Vector3>();

            // Steps ratio from 0 toward 1 by 1/VertexCount, adding one sampled vertex per step.
            // With the default of 12, ratio runs 0, 1/12, 2/12 and onward.
            for (float ratio = 0; ratio <= 1; ratio += 1.0f/VertexCount)
            {
                // Needs at least three positions, because indexes 0 to 2 are read and any further
                // points are ignored. The two nested lerps give the quadratic Bezier point: at
                // ratio 0.5 it is 0.25·P0 + 0.5·P1 + 0.25·P2.
                var tangentLineVertex1 = Vector3.Lerp(linePositions[0], linePositions[1], ratio);
                var tangentLineVertex2 = Vector3.Lerp(linePositions[1], linePositions[2], ratio);
                var bezierPoint = Vector3.Lerp(tangentLineVertex1, tangentLineVertex2, ratio);

                pointList.Add(bezierPoint);
            }
            lineRenderer.positionCount = pointList.Count;
            lineRenderer.SetPositions(pointList.ToArray());
        }
    }
}
