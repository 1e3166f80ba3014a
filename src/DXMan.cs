using UnityEngine;

// Skeleton: to be written.
public class DXMan : Prop {
}
