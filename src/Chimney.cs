/*
 * Attaches a "MachineSmoke" particle system at the top edge of this object's 2D collider, on the
 * object's own layer, and starts it when Init runs.
 */
using UnityEngine;

public class Chimney : MonoBehaviour
{
    private ParticleSystem ps;
    public virtual void Init()
    {
        float halfHeight = this.gameObject.GetComponent<Collider2D>().bounds.extents.y;


        //get pos
        ps = VFXManager.instance.AttachParticleSystem("MachineSmoke", this.transform, new Vector2(transform.position.x,transform.position.y+ halfHeight), this.gameObject.layer);
        ps.Play();



    }
}
