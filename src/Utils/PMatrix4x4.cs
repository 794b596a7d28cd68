/*
 * Wraps a Unity Matrix4x4 so protobuf-net can serialize it element by element. The matrix is held
 * in one field with no tag, and sixteen tagged properties read and write that field's elements, so
 * the serializer sees sixteen floats. A deserialized instance starts from the parameterless
 * constructor with a zero matrix, and each element is then set through its property. The implicit
 * conversion hands the matrix back to Unity code. The indexers, equality and hashing all forward
 * to the wrapped matrix.
 */
using System.Runtime.CompilerServices;
using ProtoBuf;
using UnityEngine;
namespace DalvaRen.Utils{
    /// <summary>
    /// 用于protobuf-net序列化的Matrix4x4类
    /// </summary>
    [ProtoContract]
    public class PMatrix4x4{
        /// <summary>
        /// Starts as the zero matrix rather than identity, so any element that the serialized data
        /// does not supply stays 0.
        /// </summary>
        public Matrix4x4 content=Matrix4x4.zero;
        
        /// <summary>
        /// protobuf-net creates instances through this constructor before it assigns the tagged
        /// properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PMatrix4x4(){}
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PMatrix4x4(Matrix4x4 _target){
            // Matrix4x4 is a struct, so this stores a copy, and later changes to the caller's
            // matrix are not seen here.
            content=_target;
        }
        
        /// <summary>
        /// Uses Unity's column-major flat index, row + column*4, in the range 0..15, so index 1 is
        /// m10, not m01.
        /// </summary>
        public float this[int index]{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content[index];
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content[index]=value;
        }
        
        /// <summary>
        /// Row and column are each 0..3 and map to the same element as the matching mRC property.
        /// </summary>
        public float this[int row, int column]{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content[row,column];
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content[row,column]=value;
        }
        /// <summary>
        /// Tags run in row-major order, with tag = row*4 + column + 1; for m23 that is 2*4 + 3 + 1
        /// = 12. Changing a tag stops previously serialized data from loading into the same
        /// element.
        /// </summary>
        [ProtoMember(1)]public float m00{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m00;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m00=value;
        }
        [ProtoMember(2)]public float m01{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m01;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m01=value;
        }
        [ProtoMember(3)]public float m02{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m02;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m02=value;
        }
        [ProtoMember(4)]public float m03{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m03;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m03=value;
        }
        [ProtoMember(5)]public float m10{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m10;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m10=value;
        }
        [ProtoMember(6)]public float m11{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m11;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m11=value;
        }
        [ProtoMember(7)]public float m12{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m12;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m12=value;
        }
        [ProtoMember(8)]public float m13{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m13;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m13=value;
        }
        [ProtoMember(9)]public float m20{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m20;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m20=value;
        }
        [ProtoMember(10)]public float m21{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m21;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m21=value;
        }
        [ProtoMember(11)]public float m22{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m22;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m22=value;
        }
        [ProtoMember(12)]public float m23{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m23;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m23=value;
        }
        [ProtoMember(13)]public float m30{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m30;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m30=value;
        }
        [ProtoMember(14)]public float m31{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m31;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m31=value;
        }
        [ProtoMember(15)]public float m32{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m32;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m32=value;
        }
        [ProtoMember(16)]public float m33{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => content.m33;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set=>content.m33=value;
        }
        /// <summary>
        /// Returns a copy of the struct, so edits to the result do not reach this wrapper. A null
        /// wrapper throws NullReferenceException on the member access.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator Matrix4x4(PMatrix4x4 v){
            return v.content;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj){
            // The types must match exactly, so an instance of a derived type never equals an
            // instance of the base type.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            // Delegates to Matrix4x4's own equality operator on the two wrapped matrices.
            return content == ((PMatrix4x4)obj).content;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(){
            // The hash comes from the wrapped matrix alone, matching the matrix-only comparison in
            // Equals.
            return content.GetHashCode();
        }
    }
}
