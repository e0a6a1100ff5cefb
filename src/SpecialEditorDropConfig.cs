using System.Collections.Generic;

public class SpecialEditorDropConfig
{ 
        /// <summary>
        /// 初始化时消除个数
        /// </summary>
        public int initNum;

        /// <summary>
        /// 消除间隔步数
        /// </summary>
        public int dropSpace;

        /// <summary>
        /// 单次掉落数量最小上限
        /// </summary>
        public int minCount;

        /// <summary>
        /// 单次掉落数量最大上限
        /// </summary>
		public int maxCount;

        /// <summary>
        /// 消除之后生成剩余个数多少开始步数减1
        /// </summary>
        public int spaceCount;

        /// <summary>
        /// 选择方块类型 --> 对应的消除 剩余魔镜数据
        /// </summary>
        public Dictionary<TBlockColor, RelationConfig> relation = new Dictionary<TBlockColor, RelationConfig>();

        /// <summary>
        /// 本地缓存 方块类型和消除 剩余魔镜数量
        /// </summary>
        public class RelationConfig
        {
            /// <summary>
            /// 消除个数
            /// </summary>
            public int destoryCount;

            /// <summary>
            /// 剩余方块存活数量
            /// </summary>
            public int leftCount;
        }
}
