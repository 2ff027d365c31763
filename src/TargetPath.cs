/*
 * Holds one target kind: each public constructor passes its path to the private constructor,
 * together with the matching TargetPathType and null for the other two. That private constructor
 * is marked for System.Text.Json, so deserializing, as JsonClone does, also goes through it.
 * GetGetWriteSteam switches on the type to build the matching writer.
 */
using System;
using System.Text.Json.Serialization;

namespace Lib.Transfer
{
    /// <summary>
    /// Where a job writes to: one of the TargetPathType kinds, with its writer.
    /// </summary>
    public class TargetPath : IGetGetWriter
    {
        public TargetPathType TargetPathType { get; }
        public LocalDiskPath LocalDiskPath { get; }
        public FtpPath FtpPath { get; }
        public NasPath NasPath { get; }

        public TargetPath(LocalDiskPath localDiskPath)
            : this(TargetPathType.LocalDiskPath, localDiskPath, null, null)
        {
        }

        public TargetPath(FtpPath ftpPath)
            : this(TargetPathType.FtpPath, null, ftpPath, null)
        {
        }

        public TargetPath(NasPath nasPath)
            : this(TargetPathType.NasPath, null, null, nasPath)
        {
        }

        /// <summary>
        /// The parameter names match the four properties, so System.Text.Json can pass each
        /// serialized property value into the matching parameter.
        /// </summary>
        [JsonConstructor]
        private TargetPath(TargetPathType targetPathType, LocalDiskPath localDiskPath, FtpPath ftpPath, NasPath nasPath)
        {
            TargetPathType = targetPathType;
            LocalDiskPath = localDiskPath;
            FtpPath = ftpPath;
            NasPath = nasPath;
        }

        /// <summary>
        /// When neither LocalDiskPath nor FtpPath is set, the answer is read from NasPath without a
        /// null check, so NasPath must then be set.
        /// </summary>
        public bool IsDir => LocalDiskPath?.IsDir ?? FtpPath?.IsDir ?? NasPath.IsDir;

        public IGetWriter GetGetWriteSteam()
        {
            switch (TargetPathType)
            {
                case TargetPathType.LocalDiskPath:
                    return new LocalDiskGetWriter(LocalDiskPath);
                case TargetPathType.FtpPath:
                    return new FtpGetWriter(FtpPath);
                case TargetPathType.NasPath:
                    return new NasGetWriter(NasPath);
                default:
                    // Reached only by a TargetPathType value outside the three named cases, such
                    // as one cast from an integer.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override string ToString() => $"{TargetPathType}:{(object)LocalDiskPath ?? (object)FtpPath ?? NasPath}";
    }
}
