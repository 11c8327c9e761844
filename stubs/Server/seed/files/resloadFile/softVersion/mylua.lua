-- 启动时下载并执行的Lua文件
local a, b = 3, 5
print("mylua 已运行: " .. a .. "+" .. b .. "=" .. (a + b))
