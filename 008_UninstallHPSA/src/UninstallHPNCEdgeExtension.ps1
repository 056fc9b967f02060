# Removes the network check's Edge extension (an app package) that the product installed.
Get-AppxPackage -Name "*HPNetworkCheck*" | Remove-AppxPackage
